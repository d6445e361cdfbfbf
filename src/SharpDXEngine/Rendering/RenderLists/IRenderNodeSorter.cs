using Torrarex.GameEngine.Scenes.Partitioning;
using System.Collections.Generic;

namespace Torrarex.SharpDXEngine.Rendering.RenderLists
{
    /// <summary>
    /// Decides the order in which render-nodes are drawn.
    /// </summary>
    public interface IRenderNodeSorter
    {
        /// <summary>
        /// Each call receives the list to work on, so the sorter need not own one.
        /// </summary>
        void AddNode(List<RenderListNode> nodeList, RenderListNode newNode);

        void PrepareNodes(IDefaultSceneGraphVisitor visitor, List<RenderListNode> nodeList);

        void SortNodes(List<RenderListNode> nodeList);
    }
}
