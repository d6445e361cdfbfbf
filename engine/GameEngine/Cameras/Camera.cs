using System;
using System.Collections.Generic;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Rendering.RenderTargets;
using Torrarex.GameEngine.Scenes.Nodes;

namespace Torrarex.GameEngine.Cameras
{
    /// <summary>
    /// A camera is a node: its world transform places it, the view is the inverse of that transform.
    /// A Mode2D camera draws the 2D nodes (renderer RenderMode 2D) through a screen projection: x right, y down,
    /// one unit per pixel of its target, origin at the top-left. A Mode3D camera draws the 3D nodes through a
    /// left-handed perspective projection looking along +Z (vertical field of view 45 degrees, depth 0.1 .. 1000).
    /// Both follow the size of their render target.
    /// </summary>
    public class Camera : SceneNode
    {
        private IRenderTarget _renderTarget;
        private Matrix _viewProjection = Matrix.Identity;
        private float _width, _height;    // the target size _viewProjection was built for

        public Camera(DisplayDimensionMode mode)
        {
            Mode = mode;
        }

        public DisplayDimensionMode Mode { get; }

        public Matrix ViewProjection
        {
            get
            {
                GetTargetSize(out float width, out float height);
                // A resized target changes the projection even when the node has not moved. The
                // matrix is therefore rebuilt on read whenever the target size differs from the
                // size it was built for.
                if (width != _width || height != _height)
                {
                    OnTransformUpdated();
                }

                return _viewProjection;
            }
        }

        // The target the camera draws into; the back buffer unless set.
        public IRenderTarget RenderTarget
        {
            get => _renderTarget ?? EngineManagers.RenderManager?.Target;
            set => _renderTarget = value;
        }

        // The node the camera hangs from; null until the camera is added to a scene.
        public SceneNode AttachedNode => Parent;

        // Layers this camera does not draw.
        public List<int> IgnoredList { get; } = new List<int>();

        // Screen position in pixels of the render target (top-left origin) and depth 0 (near) .. 1 (far).
        public Vector3 Project(Vector3 world)
        {
            // TransformCoordinate divides by w, so for Mode3D the result is in normalized device
            // coordinates: x and y in -1..1, z in 0..1.
            Vector3 ndc = Vector3.TransformCoordinate(world, ViewProjection);
            GetTargetSize(out float width, out float height);
            // NDC y points up and screen y points down, hence the flip. On an 800x600 target, NDC
            // (0, 0) maps to (400, 300) and NDC (-1, 1) maps to (0, 0).
            return new Vector3((ndc.X + 1f) * 0.5f * width, (1f - ndc.Y) * 0.5f * height, ndc.Z);
        }

        protected override void OnTransformUpdated()
        {
            GetTargetSize(out float width, out float height);
            _width = width;
            _height = height;
            Matrix projection;
            if (Mode == DisplayDimensionMode.Mode3D)
            {
                // The aspect ratio is width / height, e.g. 1920x1080 gives about 1.78.
                // GetTargetSize never returns 0, so the division always has a non-zero divisor.
                projection = Matrix.PerspectiveFovLH((float)Math.PI / 4f, width / height, 0.1f, 1000f);
            }
            else
            {
                // Bottom = height and top = 0 make y grow downward, with one unit per pixel.
                Matrix.OrthoOffCenterLH(0f, width, height, 0f, 0f, 1f, out projection);
            }

            // Row-vector order: a point is first taken into camera space by the inverse world
            // transform, then projected.
            _viewProjection = Matrix.Invert(SceneTransform) * projection;
        }

        private void GetTargetSize(out float width, out float height)
        {
            var target = RenderTarget;
            // A missing or zero-sized target counts as 1 pixel. This keeps the aspect ratio and
            // the orthographic bounds from being degenerate.
            width = target != null && target.Width > 0 ? target.Width : 1f;
            height = target != null && target.Height > 0 ? target.Height : 1f;
        }
    }
}
