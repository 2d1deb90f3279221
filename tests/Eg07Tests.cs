/*
 * xUnit tests drive Game1 a frame at a time through RunOneFrame, or build a Camera or Light on its
 * own, and check drawing, the effect wrapper, camera movement and turning, and the light's orbit
 * and pause. FrameGame copies the back buffer at the end of each Draw. Press sets MonoGame's
 * static keyboard state, which stays set for later frames until it is cleared. The assembly
 * attribute makes the tests run one at a time.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Eg07
{
    public class Eg07Tests
    {
        class FrameGame : Game1
        {
            internal Color[] frame;

            protected override void EndDraw()
            {
                frame = new Color[GraphicsDevice.Viewport.Width * GraphicsDevice.Viewport.Height];
                // Read before base.EndDraw presents, so frame holds the image this Draw just made.
                GraphicsDevice.GetBackBufferData(frame);
                base.EndDraw();
            }
        }

        static FrameGame Start()
        {
            FrameGame game = new FrameGame();
            // The first RunOneFrame also initializes the game and runs LoadContent, so fx, light
            // and shadowRT are ready when it returns.
            game.RunOneFrame();
            return game;
        }

        static void Press(params Keys[] keys)
        {
            // Keyboard.SetKeys is not public, so it is called through reflection; Press() with no
            // keys releases all of them.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { keys.ToList() });
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, expected + " != " + actual);
        }

        [Fact]
        public void GameDrawsTheSceneAndTheShadowPassFromTheLight()
        {
            using (FrameGame game = Start())
            {
                // the scene at the view's centre stands in front of the sky at its top-left corner
                Assert.NotEqual(game.frame[0], game.frame[game.frame.Length / 2 + game.GraphicsDevice.Viewport.Width / 2]);
                float[] depth = new float[game.shadowRT.Width * game.shadowRT.Height];
                game.shadowRT.GetData(depth);
                // 1 is the clear value, so any other depth shows that the shadow pass drew
                // something.
                Assert.Contains(depth, d => d != 1f);
            }
        }

        [Fact]
        public void EffectWrapperResolvesEveryParameterAndTechniqueOfTheShippedFx()
        {
            using (FrameGame game = Start())
                foreach (FieldInfo field in typeof(EffectEG07).GetFields())
                    Assert.True(field.GetValue(game.fx) != null, field.Name);
        }

        [Fact]
        public void WasdMovesAlongTheViewDirectionAndTheRightVector()
        {
            Vector3 start = new Vector3(0, 6, 20);
            Camera camera = new Camera(start, Vector3.Zero, MathHelper.PiOver4, 1, 0.1f, 100);
            Vector3 right = Vector3.Normalize(Vector3.Cross(camera.ViewDirection, Vector3.Up));
            GameTime halfSecond = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5));
            Press(Keys.W, Keys.D);
            camera.UpdateCameraPosition(halfSecond);
            // Half a second with W and D held gives 5 units along each direction, a speed of 10
            // units a second; S and A then undo this exactly.
            AssertNear(start + 5 * camera.ViewDirection + 5 * right, camera.Position);
            Press(Keys.S, Keys.A);
            camera.UpdateCameraPosition(halfSecond);
            Press();
            AssertNear(start, camera.Position);
        }

        [Fact]
        public void RightDragTurnsOnFromTheInitialView()
        {
            using (FrameGame game = Start())
            {
                game.camera = new Camera(new Vector3(10, 6, 20), Vector3.Zero, MathHelper.PiOver4, 1, 0.1f, 100);
                // at 10 frames a second, as at 60, the 20 px drag turns about 0.03 rad
                game.TargetElapsedTime = TimeSpan.FromSeconds(0.1);
                Vector3 before = game.camera.ViewDirection;
                Point c = game.Window.ClientBounds.Center;
                Process drag = Process.Start("xdotool", string.Format("mousemove {0} {1} mousedown 3 sleep 0.5 mousemove {0} {2} sleep 0.3 mouseup 3", c.X, c.Y, c.Y - 20));
                // RunOneFrame pumps no window events, so the SDL loop that Run drives is called here
                object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
                MethodInfo pumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
                while (!drag.HasExited)
                {
                    pumpEvents.Invoke(platform, null);
                    game.RunOneFrame();
                }
                Vector3 after = game.camera.ViewDirection;
                Assert.NotEqual(before, after);
                // A dot product above 0.99 keeps the turn under about 0.14 rad, so the view must
                // change without a jump.
                Assert.True(Vector3.Dot(before, after) > 0.99f, before + " jumped to " + after);
            }
        }

        [Fact]
        public void LightOrbitsItsLookAt()
        {
            Vector3 lookAt = new Vector3(5, 0, -3);
            Light light = new Light(new Vector3(15, 10, -3), lookAt, null);
            light.Animate(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100)));
            // The light starts 10 along x and 10 up from lookAt; 100 ms turning it 0.05 rad about
            // y means 0.5 rad a second.
            Vector3 expected = lookAt + Vector3.Transform(new Vector3(10, 10, 0), Matrix.CreateRotationY(0.05f));
            AssertNear(expected, light.Position);
            AssertNear(Vector3.Normalize(lookAt - expected), light.ViewVec);
        }

        [Fact]
        public void PKeyPausesTheLightInTheGame()
        {
            using (FrameGame game = Start())
            {
                Press(Keys.P);
                // lastKeys from the first frame lacks P, so this frame toggles Animation off; once
                // the keys are released, the next frame must leave the light in place.
                game.RunOneFrame();
                Press();
                Vector3 paused = game.light.Position;
                game.RunOneFrame();
                Assert.False(game.light.Animation);
                Assert.Equal(paused, game.light.Position);
            }
        }
    }
}
