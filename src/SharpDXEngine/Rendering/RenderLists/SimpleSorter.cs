namespace Torrarex.SharpDXEngine.Rendering.RenderLists
{
    using Torrarex.GameEngine.Scenes.Partitioning;
    using System;
    using System.Collections.Generic;


    public class SimpleSorter : RenderListSorterEx
    {
        #region Public Overridden Methods

        // Sorts the input nodes from back to front.
        public override void PrepareNodes(IDefaultSceneGraphVisitor visitor, List<RenderListNode> nodeList)
        {
            nodeList.Sort(SortBackToFront);
        }


        // Doesn't need to sort nodes again after draw sorting has occured.
        public override void SortNodes(List<RenderListNode> nodeList)
        {
        }
        #endregion
    }
}
