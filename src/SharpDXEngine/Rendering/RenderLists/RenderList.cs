/*
 * Collects the renderers for one pass as pooled nodes. Ordinary renderers go into an ordered list,
 * either appended or placed by the optional sorter. Renderers with a nonzero mask id are kept
 * apart in a dictionary keyed by that id. Subclasses implement Draw over both collections, and
 * Clear hands every node back to the shared pool, so Clear is expected between frames.
 */
using System.Collections.Generic;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Partitioning;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Renderers;
using Torrarex.SharpDXEngine.Rendering.Shaders;

namespace Torrarex.SharpDXEngine.Rendering.RenderLists
{
    public abstract class RenderList : IRenderList
    {
        /// <summary>
        /// Mask renderers keyed by MaskId; Dictionary.Add throws when a second renderer arrives
        /// with the same id.
        /// </summary>
        protected Dictionary<uint, RenderListNode> MaskList;
        protected List<RenderListNode> RendererList;
        protected IRenderNodeSorter Sorter;
        protected int AddOrderCounter;

        public abstract void Draw(IDefaultSceneGraphVisitor visitor, ShaderTechnique technique, RenderContext context);

        protected RenderList(IRenderNodeSorter sorter)
        {
            RendererList = new List<RenderListNode>();
			MaskList = new Dictionary<uint, RenderListNode>();
            Sorter = sorter;
        }

        protected RenderList()
            :this(null)
        { }

        public void Add(IRenderer renderer, GameEngine.Scenes.Nodes.ISceneNode sceneNode, uint cameraId)
        {
            var node = RenderListNode.Pool.Get();
            node.Renderer = renderer as Renderer;
            node.CameraId = cameraId;
            node.SceneNode = sceneNode;
            // AddOrder records the insertion order; the counter is not reset here but by the
            // subclass once it has drawn.
            node.AddOrder = AddOrderCounter++;

            if (renderer.MaskId != 0)
                MaskList.Add(renderer.MaskId, node);
            else
            {
                if(Sorter == null)
                    RendererList.Add(node);
                else
                    Sorter.AddNode(RendererList, node);
            }
        }

        public void Clear()
        {
            if (RendererList.Count > 0)
            {
                foreach (var node in RendererList)
                    RenderListNode.Pool.Free(node);

                RendererList.Clear();
            }

            if (MaskList.Count > 0)
            {
                foreach (var node in MaskList.Values)
                    RenderListNode.Pool.Free(node);

                MaskList.Clear();
            }
        }
    }
}
