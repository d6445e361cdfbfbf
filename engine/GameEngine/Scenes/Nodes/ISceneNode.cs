using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;

namespace Torrarex.GameEngine.Scenes.Nodes
{
    public interface ISceneNode
    {
        IRenderer Renderer { get; }

        int Layer { get; }

        // Set when the node changed; the render list clears it once the node is drawn.
        bool IsDirty { get; set; }

        // World matrix, updated by the scene every frame.
        Matrix SceneTransform { get; }
    }

    // One point of a trail, newest first in ITrailRenderer.TrailPoints.
    public class TrailPoint
    {
        public Vector3 Point;
        public Vector3 Up;
        public Vector3 Forward;

        // Age 0..1 over the trail's lifetime, and the eased value the trail fades and narrows with.
        public float Life;
        public float EasedLife;
    }
}
