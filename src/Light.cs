//
// A simple class 
// implements the data structure to store the light's position, direction,
// and view and projection matrices used during rendering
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
    /// The light orbits its fixed lookAt point; its position, direction and view matrix always stay
    /// consistent with each other.
    /// </summary>
    public class Light
    {
        bool animate = true;
        public bool Animation { get { return animate; } set { animate = value; } }

        // 3D light's position and view vector
        private Vector3 pos;
        private Vector3 lookAt;
        private Vector3 direction;

        private Matrix rot;
        // light projection
        private Matrix proj;

        private Model helper;
        private float costheta;

        public Vector3 Position { get { return pos; } }
        /// <summary>
        /// Built on each read from the current position, so it always follows the animated light.
        /// </summary>
        public Matrix lightViewMatrix { get { return Matrix.CreateLookAt(pos, lookAt, Vector3.Up); } }
        public Matrix lightProj { get { return proj; } }
        public Vector3 ViewVec { get { return direction; } }
        public float CosTheta { get { return costheta; } }
        public Model Helper { get { return helper; } }

        public Light(Vector3 _pos, Vector3 t, Model m)
        {
            helper = m;
            // setup the light's position and view
            pos = _pos;
            lookAt = t;
            direction = lookAt - pos;
            direction.Normalize();

            rot = Matrix.Identity;
            // Square aspect ratio with a 90 degree field of view, so the light frustum is a
            // symmetric cone-like pyramid.
            proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, // 90 degrees opening angle
                1.0f, // apsect ratio
                1.0f, // near plane
                1000.0f); // far plane

            // calculate cosine of halv opening angle, will be used in FX file
            costheta = (float)Math.Cos(MathHelper.PiOver4);
        }

        public void Animate(GameTime t)
        {
            if (animate) { 
                // Rotates about the vertical axis through lookAt at 0.0005 rad per ms, e.g. 16
                // ms gives 0.008 rad.
                pos = lookAt + Vector3.Transform(pos - lookAt, Matrix.CreateRotationY((float)t.ElapsedGameTime.TotalMilliseconds * 0.0005f));
                // The direction must be recomputed after every move or ViewVec would point from
                // the old position.
                direction = lookAt - pos;
                direction.Normalize();
            }
        }
    }
}
