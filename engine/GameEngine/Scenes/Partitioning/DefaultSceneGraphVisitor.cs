using System;
using System.Collections.Generic;
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Rendering.RenderTargets;
using Torrarex.GameEngine.Scenes.Nodes;

namespace Torrarex.GameEngine.Scenes.Partitioning
{
    public interface IDefaultSceneGraphVisitor
    {
        Camera GetCamera(uint cameraId);
    }

    // A node one camera sees.
    public class RenderTargetVisitedNodeHolder
    {
        public WeakReference<ISceneNode> Node { get; } = new WeakReference<ISceneNode>(null);

        public uint CameraId { get; set; }
    }

    // What one render target draws this frame: the nodes of every camera drawing into it, in visiting order.
    public class RenderTargetDrawRequest
    {
        public RenderTargetDrawRequest(IRenderTarget target)
        {
            Target = new WeakReference<IRenderTarget>(target);
        }

        public WeakReference<IRenderTarget> Target { get; }

        public List<RenderTargetVisitedNodeHolder> Requests { get; } = new List<RenderTargetVisitedNodeHolder>();

        internal uint Priority;
    }

    /// <summary>
    /// Per-frame visibility collector: the cameras to visit, and for each render target the nodes its cameras
    /// see, plus the frame's lights. The render manager locks on it while a frame is collected and drawn.
    /// </summary>
    public class DefaultSceneGraphVisitor : IDefaultSceneGraphVisitor
    {
        private readonly List<Camera> _cameras = new List<Camera>();
        private readonly List<RenderTargetDrawRequest> _cameraRequests = new List<RenderTargetDrawRequest>();
        private readonly List<List<int>> _ignoredLayers = new List<List<int>>();
        private readonly Dictionary<uint, Camera> _camerasById = new Dictionary<uint, Camera>();
        private readonly List<RenderTargetDrawRequest> _requests = new List<RenderTargetDrawRequest>();
        private readonly List<RenderTargetVisitedNodeHolder> _holders = new List<RenderTargetVisitedNodeHolder>();
        private readonly List<ILight> _lights = new List<ILight>();
        private int _usedHolders;

        // The scene's ambient term with the lights' powers folded in, so its power is 1.
        public Color3 AmbientLightColor { get; set; }

        public float AmbientLightPower => 1f;

        public IEnumerable<ILight> Lights => _lights;

        // Registers an enabled camera for this frame and marks its target to be drawn. The camera sees the nodes
        // whose renderer's RenderMode is its Mode, except those on the ignored layers.
        public void AddCameraToVisit(ref Camera camera, List<int> ignoredLayers)
        {
            var target = camera.RenderTarget;
            if (!camera.Enabled || target == null || _camerasById.ContainsKey(camera.Id))
            {
                return;
            }

            var request = _requests.Find(r => r.Target.TryGetTarget(out var t) && ReferenceEquals(t, target));
            if (request == null)
            {
                request = new RenderTargetDrawRequest(target) { Priority = target.RenderPriority };
                int index = _requests.FindIndex(r => r.Priority > request.Priority);
                _requests.Insert(index < 0 ? _requests.Count : index, request);
            }

            target.Dirty = true;
            _cameras.Add(camera);
            _cameraRequests.Add(request);
            _ignoredLayers.Add(ignoredLayers);
            _camerasById[camera.Id] = camera;
        }

        public Camera GetCamera(uint cameraId)
        {
            _camerasById.TryGetValue(cameraId, out var camera);
            return camera;
        }

        // The render targets to draw, lowest RenderPriority first (the back buffer last).
        public IEnumerable<RenderTargetDrawRequest> GetDrawRequests()
        {
            return _requests;
        }

        public void AddLight(ILight light)
        {
            _lights.Add(light);
        }

        // Adds the node to the target of every camera that sees it.
        public void Visit(ISceneNode node)
        {
            for (int i = 0; i < _cameras.Count; i++)
            {
                var camera = _cameras[i];
                if (node.Renderer.RenderMode != camera.Mode || _ignoredLayers[i].Contains(node.Layer))
                {
                    continue;
                }

                if (_usedHolders == _holders.Count)
                {
                    _holders.Add(new RenderTargetVisitedNodeHolder());
                }

                var holder = _holders[_usedHolders++];
                holder.Node.SetTarget(node);
                holder.CameraId = camera.Id;
                _cameraRequests[i].Requests.Add(holder);
            }
        }

        public void Clear()
        {
            for (int i = 0; i < _usedHolders; i++)
            {
                _holders[i].Node.SetTarget(null);
            }

            _usedHolders = 0;
            _cameras.Clear();
            _cameraRequests.Clear();
            _ignoredLayers.Clear();
            _camerasById.Clear();
            _requests.Clear();
            _lights.Clear();
        }
    }
}
