/*
 * Stores a spot light's position, colour, range (intensity), direction and cone. The full
 * constructor builds the light's view and perspective projection once, and the renderer uses them
 * for shadow passes and light drawing. ConeAngle is in radians and ShadowAngle holds the cosine of
 * half the cone.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Lanralin.Engine
{
    public class bxDeferredSpotLight : bxDeferredLight
    {
        public Vector3 position;
        public float intensity;
        public Vector3 direction;
        private float pConeAngle;
        private float pShadowAngle;
        public float coneDecay;
        
        public Color color;

        /// <summary>
        /// The setter also updates ShadowAngle, but it does not rebuild the projection or View.
        /// </summary>
        public float ConeAngle
        {
            get { return pConeAngle; }
            set
            {
                UpdateConeAngle(value);
            }
        }

        public float ShadowAngle
        {
            get { return pShadowAngle; }
            set { pShadowAngle = value; }
        }

        /// <summary>
        /// Sets nothing, so no view or projection is built.
        /// </summary>
        public bxDeferredSpotLight() { }

        public bxDeferredSpotLight(Vector3 inPosition, Color inColor, float inIntensity, Vector3 inDirection, float inConeAngle, float inConeDecay)
        {
            position = inPosition;
            color = inColor;
            intensity = inIntensity;
            direction = Vector3.Normalize(inDirection);
            // Turns degrees into radians. For example, 90 gives π/2, and ShadowAngle becomes
            // cos(π/4), about 0.7071.
            pConeAngle = (inConeAngle / 180) * MathHelper.Pi;
            pShadowAngle = Convert.ToSingle(Math.Cos(pConeAngle / 2.0f));
            coneDecay = inConeDecay;

            // The field of view is the cone, the aspect ratio is 1 and the near plane is 0.1. The
            // far plane is intensity, so intensity has to be greater than 0.1.
            projection = Matrix.CreatePerspectiveFieldOfView(pConeAngle, 1.0f, 0.1f, intensity);
            
            // Vector3.Up is tilted by the direction's pitch and yaw. A light pointing straight up
            // or down still gets an up vector that is not parallel to its direction, as
            // CreateLookAt requires.
            float y = Convert.ToSingle(Math.Asin(direction.Y));
            float x = Convert.ToSingle(Math.Atan2(direction.X, -direction.Z));

            Matrix rot = Matrix.CreateRotationX(y) * Matrix.CreateRotationY(-x);
            Vector3
                up = Vector3.Transform(Vector3.Up, rot);

            View = Matrix.CreateLookAt(position, position + direction, up);
                
        }

        /// <summary>
        /// Takes radians, unlike the constructor, which takes degrees.
        /// </summary>
        private void UpdateConeAngle(float inRadians)
        {
            pConeAngle = inRadians;
            pShadowAngle = Convert.ToSingle(Math.Cos(inRadians / 2.0f));
        }
    }
}
