/*
 * Maintains view and projection matrices and a bounding frustum for a camera that is either
 * steered by yaw and pitch or aimed at a target point. Setters for position, field of view and
 * clip planes rebuild the matrix they affect. Each rebuild ends in UpdateFrustum, so the frustum
 * uses the latest view times projection. The public yaw and pitch fields are not watched, so after
 * writing them a caller must call UpdateViewMatrix.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Lanralin.Engine
{
    /// <summary>
    /// 3D first person camera
    /// </summary>
    public class bxFPSCamera
    {
        private Matrix rotationMatrix;
        private float aspectRatio;
        private Vector3 up;
        private Vector3 target;
        private bxScreen screen;

        public Vector3 direction;
        public Matrix viewMatrix;
        public Matrix projectionMatrix;
        public float yaw;
        public float pitch;
        public float roll;

        private Vector3 position;
        public Microsoft.Xna.Framework.BoundingFrustum boundingFrustum;

        private float nearPlane; // near clip
        public float NearPlane
        {
            get { return nearPlane; }
            set { nearPlane = value; UpdateProjectionMatrix(); }
        }

        private float farPlane;// far clip
        public float FarPlane
        {
            get { return farPlane; }
            set { farPlane = value; UpdateProjectionMatrix(); }
        }

        private float fov;// Field of view

        public Vector3 Position
        {
            get { return position; }
            set { position = value; UpdateViewMatrix(); }
        }

        public float Fov
        {
            get { return fov; }
            // The setter takes degrees and stores radians, so the getter returns radians: setting
            // 45 reads back about 0.785.
            set { UpdateFov(value); }
        }

        // Constructor
        public bxFPSCamera(bxScreen inScreen, float inAspectRatio, Vector3 inPosition, float inFov, float inYaw, float inPitch)
        {
            // The frustum is created first because UpdateFov and UpdateViewMatrix both write its
            // Matrix.
            boundingFrustum = new BoundingFrustum(viewMatrix);
            screen = inScreen;
            aspectRatio = inAspectRatio;
            position = inPosition;
            yaw = inYaw;
            pitch = inPitch;
            roll = 0.0f;
            nearPlane = 0.1f;
            farPlane = 10000f;
            UpdateFov(inFov);
            UpdateViewMatrix();
        }

        private void UpdateFrustum()
        {
            boundingFrustum.Matrix = viewMatrix * projectionMatrix;
        }

        private void UpdateFov(float inFov)
        {
            fov = inFov * (float)Math.PI / 180;
            UpdateProjectionMatrix();
            UpdateFrustum();
        }

        private void UpdateProjectionMatrix()
        {
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(fov, aspectRatio, nearPlane, farPlane);
            UpdateFrustum();
        }

        public void UpdateViewMatrix()
        {
            // Pitch tilts about X, then yaw turns about Y, both applied to Forward (0,0,-1), so
            // yaw 0 and pitch 0 look down -Z. The target sits one unit ahead of the position, and
            // up tilts with the camera.
            rotationMatrix = Matrix.CreateRotationX(pitch) * Matrix.CreateRotationY(yaw);
            direction = Vector3.Transform(Vector3.Forward, rotationMatrix);
            target = position + direction;
            direction = Vector3.Normalize(direction);
            up = Vector3.Transform(Vector3.Up, rotationMatrix);
            viewMatrix = Matrix.CreateLookAt(position, target, up);
            UpdateFrustum();
        }

        public void UpdateViewMatrixLookAt()
        {
            direction = Vector3.Normalize(target - position);
            // Recovers the angles from the aim. Direction (-1,0,0) gives pitch 0 and yaw
            // atan2(1,0) = pi/2, the same yaw that UpdateViewMatrix turns back into that
            // direction.
            pitch = (float)Math.Asin(direction.Y);
            yaw = (float)Math.Atan2(-direction.X, -direction.Z);
            rotationMatrix = Matrix.CreateRotationX(pitch) * Matrix.CreateRotationY(-yaw);
            up = Vector3.Transform(Vector3.Up, rotationMatrix);
            // The view is built with world up, not with the up vector computed above.
            viewMatrix = Matrix.CreateLookAt(position, target, Vector3.Up);
            UpdateFrustum();
        }

        public void Translate(Vector3 inTranslation)
        {
            rotationMatrix = Matrix.CreateRotationX(pitch) * Matrix.CreateRotationY(yaw);
            // The offset is turned into camera space, so (0,0,-1) moves along the view direction,
            // pitch included.
            position += Vector3.Transform(inTranslation, rotationMatrix);
            UpdateViewMatrix();
        }

        public Matrix WorldViewProjection(Matrix inWorldMatrix)
        {
            // XNA multiplies row vectors, so world comes first, then view, then projection.
            return inWorldMatrix * viewMatrix * projectionMatrix;
        }

        public void LookAt(Vector3 inTarget)
        {
            LookAt(this.position, inTarget);
        }

        public void LookAt(Vector3 inPosition, Vector3 inTarget)
        {
            position = inPosition;
            target = inTarget;
            UpdateViewMatrixLookAt();
        }

    }
}
