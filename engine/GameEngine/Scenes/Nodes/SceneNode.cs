using System.Collections.Generic;
using System.Threading;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Tween;

namespace Torrarex.GameEngine.Scenes.Nodes
{
    /// <summary>
    /// A node of the scene graph: a local transform (Scale, then Rotation as yaw Y / pitch X / roll Z in radians,
    /// then Position) under its parent, and optionally a renderer and a material that are loaded once the node
    /// is in a scene and drawn from then on by every camera that sees it.
    /// </summary>
    public class SceneNode : ISceneNode, ITweenable
    {
        private static int _lastId;

        private readonly List<SceneNode> _children = new List<SceneNode>();
        private IRenderer _renderer;
        private IMaterial _material;
        private volatile bool _rendererLoaded;
        private volatile bool _materialLoaded;
        private Vector3 _position;
        private Vector3 _rotation;
        private Vector3 _scale = Vector3.One;
        private int _layer;

        public SceneNode()
        {
            Id = (uint)Interlocked.Increment(ref _lastId);
            SceneTransform = Matrix.Identity;
            IsDirty = true;
        }

        public uint Id { get; }

        public SceneNode Parent { get; private set; }

        public IReadOnlyList<SceneNode> Children => _children;

        // The scene the node is in; null while it is not attached.
        public Scene Scene { get; private set; }

        // Disabled nodes and their children are not updated.
        public bool Enabled { get; set; } = true;

        public bool InputEnabled { get; set; } = true;

        public bool IsDirty { get; set; }

        public Matrix SceneTransform { get; private set; }

        public int Layer
        {
            get => _layer;
            set { _layer = value; IsDirty = true; }
        }

        public Vector3 Position
        {
            get => _position;
            set { _position = value; IsDirty = true; }
        }

        public Vector3 Rotation
        {
            get => _rotation;
            set { _rotation = value; IsDirty = true; }
        }

        public Vector3 Scale
        {
            get => _scale;
            set { _scale = value; IsDirty = true; }
        }

        public float X
        {
            get => _position.X;
            set { _position.X = value; IsDirty = true; }
        }

        public float Y
        {
            get => _position.Y;
            set { _position.Y = value; IsDirty = true; }
        }

        public float Z
        {
            get => _position.Z;
            set { _position.Z = value; IsDirty = true; }
        }

        public IRenderer Renderer
        {
            get => _renderer;
            set
            {
                _renderer = value;
                _rendererLoaded = false;
                if (Scene != null)
                {
                    LoadRenderer();
                }
            }
        }

        public IMaterial Material
        {
            get => _material;
            set
            {
                _material = value;
                _materialLoaded = false;
                if (Scene != null)
                {
                    LoadMaterial();
                }
            }
        }

        // True once the renderer and the material have finished loading.
        public bool IsLoaded => _renderer != null && _material != null && _rendererLoaded && _materialLoaded;

        public void AddChild(SceneNode child)
        {
            child.Parent?.RemoveChild(child);
            child.Parent = this;
            _children.Add(child);
            if (Scene != null)
            {
                child.Attach(Scene);
            }
        }

        public void RemoveChild(SceneNode child)
        {
            if (!_children.Remove(child))
            {
                return;
            }

            child.Parent = null;
            if (child.Scene != null)
            {
                child.Detach();
            }
        }

        public Vector3 ToGlobal(Vector3 local)
        {
            return Vector3.TransformCoordinate(local, SceneTransform);
        }

        // Called once per frame by Scene.Update while the node and its parents are enabled.
        public virtual void Update(GameTime time)
        {
        }

        // The matrix handed to the renderer; sprites add their frame size here.
        protected virtual Matrix GetRendererTransform()
        {
            return SceneTransform;
        }

        // Called after SceneTransform was recomputed.
        protected virtual void OnTransformUpdated()
        {
        }

        internal void UpdateTransforms(ref Matrix parentTransform)
        {
            SceneTransform = Matrix.Scaling(_scale) * Matrix.RotationYawPitchRoll(_rotation.Y, _rotation.X, _rotation.Z)
                * Matrix.Translation(_position) * parentTransform;
            OnTransformUpdated();

            if (_renderer != null)
            {
                Matrix rendererTransform = GetRendererTransform();
                _renderer.UpdateTransform(ref rendererTransform);
            }

            if (_material is IBaseMaterial baseMaterial)
            {
                // A node has no alpha of its own, so its material's alpha is the combined alpha.
                baseMaterial.CombinedAlpha = baseMaterial.Alpha;
            }

            Matrix world = SceneTransform;
            for (int i = 0; i < _children.Count; i++)
            {
                _children[i].UpdateTransforms(ref world);
            }
        }

        internal void UpdateTree(GameTime time)
        {
            if (!Enabled)
            {
                return;
            }

            Update(time);
            for (int i = 0; i < _children.Count; i++)
            {
                _children[i].UpdateTree(time);
            }
        }

        internal void Attach(Scene scene)
        {
            Scene = scene;
            scene.OnNodeAttached(this);
            if (_renderer != null && !_rendererLoaded)
            {
                LoadRenderer();
            }
            if (_material != null && !_materialLoaded)
            {
                LoadMaterial();
            }

            foreach (var child in _children)
            {
                child.Attach(scene);
            }
        }

        internal void Detach()
        {
            Scene.OnNodeDetached(this);
            Scene = null;
            foreach (var child in _children)
            {
                child.Detach();
            }
        }

        private void LoadRenderer()
        {
            var renderer = _renderer;
            renderer?.Load(loaded =>
            {
                if (ReferenceEquals(loaded, _renderer))
                {
                    _rendererLoaded = true;
                }
            });
        }

        private void LoadMaterial()
        {
            var material = _material;
            material?.Load(loaded =>
            {
                if (ReferenceEquals(loaded, _material))
                {
                    _materialLoaded = true;
                }
            });
        }
    }
}
