using System.Collections.Generic;
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Gui.Controls;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Scenes.Partitioning;

namespace Torrarex.GameEngine.Scenes
{
    /// <summary>
    /// The scene graph under Root, its cameras (nodes), its lights and its GUI controls.
    /// A new scene holds one camera, DefaultCamera: a 2D screen camera drawing into the back buffer.
    /// </summary>
    public class Scene
    {
        private readonly Dictionary<uint, Camera> _cameras = new Dictionary<uint, Camera>();
        private readonly List<ILight> _lights = new List<ILight>();

        public Scene()
        {
            Root = new SceneNode();
            Root.Attach(this);
            DefaultCamera = new Camera(DisplayDimensionMode.Mode2D);
            AddNode(DefaultCamera);
        }

        // Divides the add order of 2D nodes into their sprite depth.
        public const float DepthLatency = 100000f;

        public SceneNode Root { get; }

        public Camera DefaultCamera { get; }

        // The GUI controls the game draws each frame.
        public List<IControl> Controls { get; } = new List<IControl>();

        // Every node under Root, parents before children.
        public IEnumerable<SceneNode> Nodes => Descendants(Root);

        public IEnumerable<KeyValuePair<uint, Camera>> GetCameras()
        {
            return _cameras;
        }

        // Adds the node under Root; its renderer and material are loaded, and it is drawn once they are.
        public void AddNode(ISceneNode node)
        {
            Root.AddChild((SceneNode)node);
        }

        // Ambient lights add up to the ambient term; the other lights reach lighted materials by their LightId.
        public void AddLight(ILight light)
        {
            _lights.Add(light);
        }

        public void RemoveLight(ILight light)
        {
            _lights.Remove(light);
        }

        public void Update(GameTime time)
        {
            var identity = Matrix.Identity;
            Root.UpdateTransforms(ref identity);
            Root.UpdateTree(time);
        }

        // Updates the transforms, then hands the visitor the lights and, for its cameras, every loaded node.
        public void PreDraw(GameTime time, DefaultSceneGraphVisitor visitor)
        {
            var identity = Matrix.Identity;
            Root.UpdateTransforms(ref identity);

            var ambient = Color3.Black;
            foreach (var light in _lights)
            {
                if (light is AmbientLight ambientLight)
                {
                    ambient = new Color3(
                        ambient.Red + ambientLight.Color.Red * ambientLight.Power,
                        ambient.Green + ambientLight.Color.Green * ambientLight.Power,
                        ambient.Blue + ambientLight.Color.Blue * ambientLight.Power);
                }
                else
                {
                    visitor.AddLight(light);
                }
            }
            visitor.AmbientLightColor = ambient;

            Visit(Root, visitor);
        }

        // The frame is drawn: what changed has been shown.
        public void PostDraw(GameTime time)
        {
            foreach (var node in Nodes)
            {
                node.IsDirty = false;
            }
        }

        internal void OnNodeAttached(SceneNode node)
        {
            if (node is Camera camera)
            {
                _cameras[camera.Id] = camera;
            }
        }

        internal void OnNodeDetached(SceneNode node)
        {
            _cameras.Remove(node.Id);
        }

        private static void Visit(SceneNode node, DefaultSceneGraphVisitor visitor)
        {
            if (node.IsLoaded)
            {
                visitor.Visit(node);
            }

            foreach (var child in node.Children)
            {
                Visit(child, visitor);
            }
        }

        private static IEnumerable<SceneNode> Descendants(SceneNode node)
        {
            foreach (var child in node.Children)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
