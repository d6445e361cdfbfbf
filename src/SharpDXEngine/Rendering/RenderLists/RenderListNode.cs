/*
 * Pooled entry of a render list that pairs a renderer with its scene node and camera id; AddOrder
 * and ScreenZ are ordering keys written by the list and the sorter.
 */
using System.Runtime.CompilerServices;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Rendering.Renderers;
using Torrarex.Win10.Core.Utils;

namespace Torrarex.SharpDXEngine.Rendering.RenderLists
{
    public class RenderListNode : IPoolable
    {
        public Renderer Renderer;
        public ISceneNode SceneNode;
        public float ScreenZ;
        public int AddOrder;
        public uint CameraId;

        public RenderListNode(IRenderer renderer, ISceneNode node, uint cameraId)
        {
            Renderer = renderer as Renderer;
			CameraId = cameraId;
            SceneNode = node;
            ScreenZ = 0;
        }

        public RenderListNode()
            :this(null, null, 0)
        { }

        /// <summary>
        /// Drops references before reuse; CameraId is not touched here because Add overwrites it.
        /// </summary>
        public void ResetForPool()
        {
            Renderer = null;
            SceneNode = null;
            ScreenZ = 0;
            AddOrder = 0;
        }

        /// <summary>
        /// One static pool shared by every render list.
        /// </summary>
        public static MemoryPool<RenderListNode> Pool = new MemoryPool<RenderListNode>();
    }
}
