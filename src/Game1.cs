//
// The example's main class: a shadow mapped scene lit by the animated spot light
//

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Eg07
{
    /// <summary>
    /// Each frame Update moves the camera and the light, and Draw renders twice: first the scene's
    /// depth seen from the light into shadowRT, then the camera's view, whose techniques read that
    /// target as fx.Shadowmap. The single effect fx.FX serves every model, and only its technique
    /// and matrices change between draws.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        internal EffectEG07 fx;
        internal Camera camera;
        internal Light light;
        internal RenderTarget2D shadowRT;
        Model sky, ground, obj;
        /// <summary>
        /// Keyboard state from the previous Update; comparing against it makes P act once, on the
        /// frame it goes down, rather than on every frame it is held.
        /// </summary>
        KeyboardState lastKeys;

        /// <summary>
        /// Scale is applied before translation. With a unit cube spanning -0.5 to 0.5, as the
        /// stub's model does, the ground becomes 60x1x60, and the -0.5 shift puts its top face at y
        /// 0.
        /// </summary>
        Matrix groundWorld = Matrix.CreateScale(60, 1, 60) * Matrix.CreateTranslation(0, -0.5f, 0);
        Matrix objWorld = Matrix.CreateScale(4) * Matrix.CreateTranslation(0, 2, 0);
        /// <summary>
        /// The ground model again, as a thin 12x0.2x12 slab: its -0.1 to 0.1 span, shifted up by
        /// 0.1, lies from y 0 to 0.2, off to the side at x 14, z -8.
        /// </summary>
        Matrix surfaceWorld = Matrix.CreateScale(12, 0.2f, 12) * Matrix.CreateTranslation(14, 0.1f, -8);

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            // Swapped in before LoadContent runs, so every Content.Load below goes through the
            // stub.
            Content = new StubContentManager(Services);
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            fx = new EffectEG07(Content.Load<Effect>("EG07"));
            light = new Light(new Vector3(12, 10, 0), Vector3.Zero, Content.Load<Model>("helper"));
            camera = new Camera(new Vector3(0, 10, 35), Vector3.Zero, MathHelper.PiOver4, GraphicsDevice.Viewport.AspectRatio, 0.1f, 1000f);
            // One float per texel holds the depth seen from the light; Depth24 gives the shadow
            // pass its own depth test, so the nearest surface wins.
            shadowRT = new RenderTarget2D(GraphicsDevice, 1024, 1024, false, SurfaceFormat.Single, DepthFormat.Depth24);
            sky = Content.Load<Model>("sky");
            ground = Content.Load<Model>("ground");
            obj = Content.Load<Model>("object");

            Texture2D bump = Content.Load<Texture2D>("bump");
            fx.TexImage.SetValue(Content.Load<Texture2D>("texture"));
            fx.LightMap.SetValue(Content.Load<Texture2D>("lightmap"));
            fx.EnvMap.SetValue(Content.Load<TextureCube>("envmap"));
            fx.BumpMap.SetValue(bump);
            fx.sBumpTexX.SetValue(1f / bump.Width);
            fx.sBumpTexY.SetValue(1f / bump.Height);
            fx.Shadowmap.SetValue(shadowRT);
            fx.ShMapX.SetValue(1f / shadowRT.Width);
            fx.ShMapY.SetValue(1f / shadowRT.Height);
            fx.DepthScale.SetValue(1f / 1000f);
            fx.DepthBias.SetValue(0.002f);
            fx.Shadowmapping.SetValue(true);
            fx.Pcf.SetValue(true);
            fx.BackProjectionCut.SetValue(true);
            fx.TexScale.SetValue(4f);
            fx.Ambient.SetValue(new Vector4(0.2f, 0.2f, 0.2f, 1));
            fx.Diffuse.SetValue(new Vector4(1, 1, 0.9f, 1));
            fx.Specular.SetValue(new Vector4(0.5f, 0.5f, 0.5f, 1));
            fx.Gloss.SetValue(32f);
            fx.FX.Parameters["cosTheta"].SetValue(light.CosTheta);
        }

        protected override void Update(GameTime gameTime)
        {
            KeyboardState keys = Keyboard.GetState();
            if (keys.IsKeyDown(Keys.Escape) || GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                Exit();
            if (keys.IsKeyDown(Keys.P) && lastKeys.IsKeyUp(Keys.P))
                light.Animation = !light.Animation;
            lastKeys = keys;

            camera.updateView(gameTime);
            light.Animate(gameTime);
            fx.Time.SetValue((float)gameTime.TotalGameTime.TotalSeconds);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            Matrix lightViewProj = light.lightViewMatrix * light.lightProj;
            fx.LightViewProj.SetValue(lightViewProj);
            // Row vectors: a camera view-space point times the inverse view gives world space, and
            // lightViewProj then takes it to the light's clip space.
            fx.ViewToLightProj.SetValue(Matrix.Invert(camera.ViewMatrix) * lightViewProj);
            fx.LightDirVS.SetValue(Vector3.TransformNormal(light.ViewVec, camera.ViewMatrix));
            fx.LightPos.SetValue(light.Position);
            fx.ViewPos.SetValue(camera.Position);

            // shadow pass: the scene's depth seen from the light
            GraphicsDevice.SetRenderTarget(shadowRT);
            // White clears the single float channel to 1, the farthest depth, so texels that
            // nothing covers read as far away as possible.
            GraphicsDevice.Clear(Color.White);
            DrawScene(fx.shadow, fx.shadow, fx.shadow, lightViewProj);
            // shadowRT must be unbound before the camera pass can read it as a texture.
            GraphicsDevice.SetRenderTarget(null);

            Matrix viewProj = camera.ViewMatrix * camera.PerspectiveMatrix;
            GraphicsDevice.Clear(Color.CornflowerBlue);
            // Culling is off for the sky because the camera sits inside it and faces its inner
            // sides.
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            // Centred on the camera so the sky moves with the viewer; at scale 800 a unit cube's
            // corners lie about 693 away, inside the far plane of 1000.
            DrawModel(sky, Matrix.CreateScale(800) * Matrix.CreateTranslation(camera.Position), fx.sky, viewProj);
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            DrawScene(fx.shadowbump, fx.def, fx.shadowbumpanimated, viewProj);
            DrawModel(light.Helper, Matrix.CreateTranslation(light.Position), fx.helper, viewProj);
            base.Draw(gameTime);
        }

        void DrawScene(EffectTechnique groundTech, EffectTechnique objTech, EffectTechnique surfaceTech, Matrix viewProj)
        {
            DrawModel(ground, groundWorld, groundTech, viewProj);
            DrawModel(obj, objWorld, objTech, viewProj);
            DrawModel(ground, surfaceWorld, surfaceTech, viewProj);
        }

        void DrawModel(Model m, Matrix world, EffectTechnique technique, Matrix viewProj)
        {
            fx.FX.CurrentTechnique = technique;
            fx.World.SetValue(world);
            fx.WorldView.SetValue(world * camera.ViewMatrix);
            fx.WorldViewProj.SetValue(world * viewProj);
            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = fx.FX;
                mesh.Draw();
            }
        }
    }
}
