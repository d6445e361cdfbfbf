/*
 * Orders render nodes in two passes. PrepareNodes sorts by layer, render mode and insertion order,
 * then splits the list into buckets wherever 2D turns into 3D. It gives each 2D node a fresh
 * insertion order and a negative screen depth, and sets each 3D node's screen depth to its
 * projected position. SortNodes then sorts by layer, render mode and blending, with opaque nodes
 * by ascending ScreenZ and blended ones by descending ScreenZ.
 */
using System.Collections.Generic;
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Scenes.Partitioning;
using Torrarex.GameEngine.Tween;
using Torrarex.SharpDXEngine.Rendering.Renderers;

namespace Torrarex.SharpDXEngine.Rendering.RenderLists
{
    public class RenderListSorterEx : IRenderNodeSorter
    {
        public void AddNode(List<RenderListNode> nodeList, RenderListNode newNode)
        {
            // Appends only; all ordering is left to PrepareNodes and SortNodes.
            nodeList.Add(newNode);
        }

        public virtual void PrepareNodes(IDefaultSceneGraphVisitor visitor, List<RenderListNode> nodeList)
        {
            nodeList.Sort((a, b) => SortBackToFront(a, b));

            // nodeList[0] throws on an empty list; RenderListEx.Draw calls this only when at least
            // one node exists.
            var nodeRenderer = nodeList[0].Renderer;
            var lastMode = nodeRenderer.RenderMode;
            var layer2D = nodeRenderer.Layer;

            int lastIdx = 0;

            for (int i = 0; i < nodeList.Count; i++)
            {
                var r = nodeList[i].Renderer;
                var mode = r.RenderMode;
                var layer = r.Layer;

                // A bucket ends at the node where 2D turns into 3D, that 3D node included, and the
                // next bucket starts after it. Example: modes 2D, 2D, 3D, 3D give buckets 0..2 and
                // 3..3.
                if (lastMode == DisplayDimensionMode.Mode2D && mode == DisplayDimensionMode.Mode3D)
                {
                    // layer2D holds the previous node's layer, which every 2D node in the bucket
                    // takes.
                    ProcessBucket(visitor, nodeList, lastIdx, i, layer2D);
                    lastIdx = i + 1;
                }

                lastMode = mode;
                layer2D = layer;
            }

            if (lastIdx <= nodeList.Count - 1)
                ProcessBucket(visitor, nodeList, lastIdx, nodeList.Count - 1, layer2D);
        }

        /// <summary>
        /// Within a bucket, 2D nodes are numbered from 0 in list order, with ScreenZ set to minus
        /// that number. 3D nodes get the Z of their world translation, read from the fourth entry
        /// of the first three columns and projected by their camera.
        /// </summary>
        private static void ProcessBucket(IDefaultSceneGraphVisitor visitor, IReadOnlyList<RenderListNode> nodeList, int first, int last, int layer2D)
        {
            var addOrder = 0;
            while (first <= last)
            {
                var node = nodeList[first++];
                if (node.Renderer.RenderMode == DisplayDimensionMode.Mode2D)
                {
                    node.AddOrder = addOrder++;
                    node.ScreenZ = -node.AddOrder;
                    node.Renderer.Layer = layer2D;
                }
                else
                {
                    var st = node.SceneNode.SceneTransform;
                    var camera = visitor.GetCamera(node.CameraId);
                    node.ScreenZ =camera.Project(new GameEngine.Maths.Vector3(st.Column1[3], st.Column2[3], st.Column3[3])).Z;
                }
            }
        }

        protected static int SortBackToFront(RenderListNode a, RenderListNode b)
        {
            var layer = a.Renderer.Layer;
            var layer2 = b.Renderer.Layer;

            if (layer > layer2)
                return 1;

            if (layer < layer2)
                return -1;

            var rm = (int)a.Renderer.RenderMode;
            var rm2 = (int)b.Renderer.RenderMode;

            if (rm > rm2)
                return 1;

            if (rm < rm2)
                return -1;

            // Ties fall back to insertion order, which gives a deterministic result even though
            // List.Sort is not stable.
            return a.AddOrder - b.AddOrder;
        }

        public virtual void SortNodes(List<RenderListNode> nodeList)
        {
            nodeList.Sort((a, b) => Compare(a, b));
        }

        public int Compare(RenderListNode a, RenderListNode b)
        {
            var layer = a.Renderer.Layer;
            var layer2 = b.Renderer.Layer;

            if (layer > layer2)
                return 1;

            if (layer < layer2)
                return -1;

            var rm = (int)a.Renderer.RenderMode;
            var rm2 = (int)b.Renderer.RenderMode;

            if (rm > rm2)
                return 1;

            if (rm < rm2)
                return -1;

            // A node counts as blended when its material requires blending and its renderer does
            // not force opaque sorting; blended nodes sort after opaque ones.
            var opaqueType = ((a.SceneNode as ITweenable).Material.RequiresBlending && !a.Renderer.ForceOpaqueSort) ? 1 : 0;
            var opaqueType2 = ((b.SceneNode as ITweenable).Material.RequiresBlending && !b.Renderer.ForceOpaqueSort) ? 1 : 0;

            if (opaqueType > opaqueType2)
                return 1;

            if (opaqueType < opaqueType2)
                return -1;

            // Blended nodes go by descending ScreenZ, opaque ones by ascending ScreenZ.
            if (opaqueType == 1)
            {
                if (a.ScreenZ > b.ScreenZ) return -1;
                if (a.ScreenZ < b.ScreenZ) return 1;
                return 0;
            }

            if (a.ScreenZ > b.ScreenZ) return 1;
            if (a.ScreenZ < b.ScreenZ) return -1;

            return 0;
        }
    }
}
