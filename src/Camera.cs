//
// A simplified camera class akin to XNA's BasicCamera sample
//
// http://create.msdn.com/en-US/education/catalog/sample/free_look
//

using System;
using System.Linq;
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
    /// Camera keeps a position, a unit view direction and yaw/pitch angles, and rebuilds the view
    /// matrix each update, while the perspective matrix is set once in the constructor and never
    /// changed.
    /// </summary>
    public class Camera
    {
        private Matrix view;
        private Matrix perspective;

        private Vector3 position;
        private Vector3 direction;

        /// <summary>
        /// Screen point where the current right-button drag began; the mouse is put back here each
        /// frame, so each reading is a fresh per-frame offset.
        /// </summary>
        private Vector2 startPos;

        /// <summary>
        /// Radians; while rotating, direction is rebuilt from these two angles.
        /// </summary>
        float yaw;
        float pitch;
        bool rotating;

        /// <summary>
        /// World units per second, scaled by elapsed time in UpdateCameraPosition.
        /// </summary>
        private float moveSpeed;
        /// <summary>
        /// Radians turned per pixel of mouse offset.
        /// </summary>
        private float rotspeed;
        public Vector3 Position { get { return position; } }

        public Matrix ViewMatrix { get { return view; } }
        public Matrix PerspectiveMatrix { get { return perspective; } }
        public Vector3 ViewDirection { get { return direction; } }

        /// <summary>
        /// Yaw and pitch start from the initial direction, so the first mouse turn continues
        /// from the view towards lookAt.
        /// </summary>
        public Camera(Vector3 pos, Vector3 lookAt, float fov, float aspect, float nearP, float farP)
        {
            position = pos;
            // lookAt must differ from pos, or there is no direction to normalize.
            direction = lookAt - position;
            direction.Normalize();
            // Forward is -Z, so direction (0,0,-1) gives yaw 0 and (-1,0,0) gives yaw π/2,
            // matching what CreateFromYawPitchRoll later turns Vector3.Forward into.
            yaw = (float)Math.Atan2(-direction.X, -direction.Z);
            // Direction is unit length, so Y lies in [-1,1] and Asin is defined.
            pitch = (float)Math.Asin(direction.Y);
            moveSpeed = 10;
            rotspeed = 0.0016f;
            view = Matrix.CreateLookAt(position, position + direction, Vector3.Up);
            perspective = Matrix.CreatePerspectiveFieldOfView(fov, aspect, nearP, farP);
        }



        public void UpdateCameraPosition(GameTime time)
        {
            Vector3 moveDirection = direction;
            // Right-hand strafe vector: for direction (0,0,-1) the cross product gives (1,0,0).
            Vector3 tmp = Vector3.Cross(direction, Vector3.Up);
            tmp.Normalize();
            KeyboardState keyboardState = Keyboard.GetState();
            GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
            if (keyboardState.IsKeyDown(Keys.A) || gamePadState.DPad.Left == ButtonState.Pressed)
                position -= moveSpeed * ((float)time.ElapsedGameTime.TotalMilliseconds/1000f) * tmp;
            if (keyboardState.IsKeyDown(Keys.D) || gamePadState.DPad.Right == ButtonState.Pressed)
                position += moveSpeed * ((float)time.ElapsedGameTime.TotalMilliseconds / 1000f) * tmp;
            // Moves along the full view direction, vertical part included, so looking up and
            // pressing W climbs.
            if (keyboardState.IsKeyDown(Keys.W) || gamePadState.DPad.Up == ButtonState.Pressed)
                position += moveSpeed * ((float)time.ElapsedGameTime.TotalMilliseconds / 1000f) * moveDirection;
            if (keyboardState.IsKeyDown(Keys.S) || gamePadState.DPad.Down == ButtonState.Pressed)
                position -= moveSpeed * ((float)time.ElapsedGameTime.TotalMilliseconds / 1000f) * moveDirection;
            // Uses Vector3.Up instead of the tilted up vector from rotation.
            view = Matrix.CreateLookAt(position, position + direction, Vector3.Up);
            
            
        }

        public void updateView(GameTime time)
        {
            // Rotation runs first so movement follows this frame's new direction.
            UpdateCameraRotation(time);
            UpdateCameraPosition(time);
        }
        public void UpdateCameraRotation(GameTime time)
        {
            MouseState ms = Mouse.GetState();
            if (ms.RightButton == ButtonState.Pressed)
            {

                // On the first pressed frame only the start point is stored and no turn happens.
                if (!rotating)
                {
                    rotating = true;
                    startPos = new Vector2();
                    startPos.X = ms.X;
                    startPos.Y = ms.Y;
                    
                   
                }
                else
                {
                    Vector2 newPos = new Vector2();
                    // Moving the mouse left or up gives a positive offset, which raises yaw or
                    // pitch.
                    newPos.X = (int)startPos.X - ms.X;
                    newPos.Y = (int)startPos.Y - ms.Y;
                    // Warping back to the start lets dragging continue past the screen edge.
                    Mouse.SetPosition((int)startPos.X, (int)startPos.Y);
                    // Pixel offset times rotspeed, e.g. 50 px at 0.0016 gives 0.08 rad at any
                    // frame rate.
                    pitch += newPos.Y * rotspeed;
                    yaw += newPos.X * rotspeed;
                    // Clamped just short of ±π/2 so direction never lines up with Up, which would
                    // zero the strafe cross product.
                    pitch = Math.Max(-(MathHelper.PiOver2 - 0.005f), pitch);
                    pitch = Math.Min((MathHelper.PiOver2 - 0.005f), pitch);
                    Matrix matRot = Matrix.CreateFromYawPitchRoll(yaw, pitch, 0);
                    Vector3 newUp = Vector3.Transform(Vector3.Up, matRot);
                    Vector3 newForward = Vector3.Transform(Vector3.Forward, matRot);
                    direction = newForward;
                    direction.Normalize();
                    view = Matrix.CreateLookAt(position, position + direction, newUp);
                }
            }
            // Releasing ends the drag, so the next press captures a new start point.
            if (ms.RightButton == ButtonState.Released)
                rotating = false;
        }

    }
}
