/*
 * Draws the collected renderers of one pass in order, feeding textured sprite nodes into a sprite
 * batch and drawing everything else directly. Draw lets the sorter prepare and sort the list, then
 * walks it. It flushes the batch whenever sort mode, layer, stencil mask or camera changes, so
 * batched sprites land before anything drawn after them. UpdateMask and DrawRenderer share the
 * cached 2D and 3D camera ids with Draw, so the per-frame constant buffers are rewritten only when
 * a node's camera differs from the one last uploaded for its mode.
 */
using System.Collections.Generic;
using Torrarex.GameEngine.Cameras;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Scenes.Partitioning;
using Torrarex.GameEngine.Tween;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Renderers;
using Torrarex.SharpDXEngine.Rendering.Shaders;

namespace Torrarex.SharpDXEngine.Rendering.RenderLists
{
    public class RenderListEx : RenderList
    {
        /// <summary>
        /// Camera of the previous node, used to skip the visitor's camera lookup when consecutive
        /// nodes share a camera.
        /// </summary>
        private int _lastCameraId;
        private int _lastCameraId2D, _lastCameraId3D;    // Cameras whose view-projection the 2D / 3D per-frame constants hold
        private Camera _currentCamera;

        public RenderListEx(IRenderNodeSorter sorter)
            :base(sorter)
        { }

        public override void Draw(IDefaultSceneGraphVisitor visitor, ShaderTechnique technique, RenderContext context)
        {
            if (RendererList.Count == 0)
                return;

            if (Sorter != null)
            {
                Sorter.PrepareNodes(visitor, RendererList);
                Sorter.SortNodes(RendererList);
            }
            
            var currentMaskId = 0u;
            // Setting the caches to -1 forces the first node of each mode to upload its camera
            // constants.
            _lastCameraId = _lastCameraId2D = _lastCameraId3D = -1;

            for (var index = 0; index < RendererList.Count; index++)
            {
                var node = RendererList[index];
                var renderer = node.Renderer;
                // Nodes whose material does not implement IMaterialImplementation are skipped
                // entirely, and their dirty flag is not reset.
                var material = ((ITweenable)node.SceneNode).Material as IMaterialImplementation;

                if (material == null)
                    continue;

                // A new sort mode or layer flushes pending sprites and clears only depth, so the
                // next layer is not depth-tested against earlier ones; otherwise, a switch to a
                // different nonzero target mask flushes so that queued sprites are drawn under the
                // old stencil.
                if (context.CurrentSortMode != renderer.SortMode || context.CurrentLayer != node.Renderer.Layer)
                {
                    context.SpriteBatch.Flush(context);
                    context.State.RenderTarget.Clear(context.Devices, false, true, false);
                }
                else if (currentMaskId != node.Renderer.TargetMaskId && node.Renderer.TargetMaskId != 0u)
                    context.SpriteBatch.Flush(context);
                
                // Optimization: Change z-depth only in 2D mode and if node requires a custom ordering
                if (renderer.RenderMode == DisplayDimensionMode.Mode2D && renderer is IDepthRenderer && renderer.SortMode != DisplayDimensionMode.Mode3D)
                {
                    ((ITweenable)node.SceneNode).Z = 0;    // Custom ordering requires the same Z for all nodes, actual order is cached in Depth
                    ((IDepthRenderer)renderer).Depth = (RendererList.Count - node.AddOrder)/Scene.DepthLatency;
                }
                
                if (_lastCameraId != node.CameraId)
                    _currentCamera = visitor.GetCamera(node.CameraId);

                // Only SpriteNodes whose material is exactly TexturedMaterial (not a subclass) and
                // whose SpriteRenderer has batching enabled are batched; all other nodes are drawn
                // immediately.
                if (node.SceneNode is SpriteNode && ((ITweenable)node.SceneNode).Material.GetType() == typeof (TexturedMaterial) && ((SpriteRenderer)node.Renderer).BatchingEnabled)
                {
                    currentMaskId = UpdateMask(context, visitor, technique, currentMaskId, node.Renderer.TargetMaskId);

                    // The 2D constants must match the sprites' camera, so a camera change first
                    // flushes the sprites queued under the old view-projection.
                    if (_lastCameraId2D != ((SceneNode)_currentCamera).Id)
                    {
                        context.SpriteBatch.Flush(context);
                        _lastCameraId2D = (int)((SceneNode)_currentCamera).Id;

                        var vp = _currentCamera.ViewProjection;
                        vp.Transpose();
                        context.ConstantsPerFrame2D.ViewProjection = vp;
                        context.ConstantBufferPerFrame2D.UpdateValue(ref context.ConstantsPerFrame2D, context);
                    }

                    // Recording sort mode and layer lets the check at the top of the loop detect a
                    // change on the next node.
                    context.CurrentSortMode = renderer.SortMode;
                    context.CurrentLayer = node.Renderer.Layer;
                    context.SpriteBatch.Draw(context, node.SceneNode as SpriteNode);
                }
                else
                {
                    // Flushing first keeps the queued sprites ahead of this directly drawn node.
                    context.SpriteBatch.Flush(context);
                    currentMaskId = UpdateMask(context, visitor, technique, currentMaskId, node.Renderer.TargetMaskId);
                    DrawRenderer(renderer, material, _currentCamera, renderer.Layer, technique, context);
                }
                
                // Cached as the camera scene node's Id and compared with the next node's CameraId.
                _lastCameraId = (int)((SceneNode)_currentCamera).Id;
                node.SceneNode.IsDirty = false;
            }

            context.SpriteBatch.Flush(context);
            // Restarts insertion numbering for the next frame's Add calls.
            AddOrderCounter = 0;
        }

        /// <summary>
        /// Switches the active stencil mask. A target equal to the current mask, or a zero target,
        /// keeps the current mask. Otherwise an active mask's stencil is cleared, and the target's
        /// mask renderer, taken from MaskList, is drawn with its own camera. The method returns the
        /// mask now in effect, which the caller must store. Example: current 0 and target 5 draws
        /// mask 5 without clearing; a later target 7 clears the stencil and draws mask 7.
        /// </summary>
        private uint UpdateMask(RenderContext context, IDefaultSceneGraphVisitor visitor, ShaderTechnique technique, uint currentMaskId, uint targetMaskId)
        {
            if (currentMaskId == targetMaskId || targetMaskId == 0u)
                return currentMaskId;    //Nothing to Do

            if (currentMaskId != 0u)
                context.State.RenderTarget.Clear(context.Devices, false, false, true);

            RenderListNode node;
            // A node that targets a mask never added throws KeyNotFoundException.
            if (!MaskList.TryGetValue(targetMaskId, out node))
                throw new KeyNotFoundException("targetMaskId");

            DrawRenderer(node.Renderer, ((ITweenable)node.SceneNode).Material as IMaterialImplementation, visitor.GetCamera(node.CameraId), node.Renderer.Layer, technique, context);
            return targetMaskId;
        }

        /// <summary>
        /// Uploads the camera's transposed view-projection to the 2D or 3D per-frame constants when
        /// the camera differs from that mode's cached one; for 3D it also uploads the camera's
        /// global origin as its position. It then prepares the material, applies the optional
        /// effect and draws. If preparation or the effect fails, nothing is drawn and the context's
        /// sort mode and layer keep their old values.
        /// </summary>
        private void DrawRenderer(Renderer renderer, IMaterialImplementation material, Camera nodeCamera, int layer, ShaderTechnique technique, RenderContext context)
        {
            if ((renderer.RenderMode == DisplayDimensionMode.Mode2D ? _lastCameraId2D : _lastCameraId3D) != ((SceneNode)nodeCamera).Id)
            {
                var vp = nodeCamera.ViewProjection;
                vp.Transpose();
                
                if (renderer.RenderMode == DisplayDimensionMode.Mode2D)
                {
                    context.ConstantsPerFrame2D.ViewProjection = vp;
                    context.ConstantBufferPerFrame2D.UpdateValue(ref context.ConstantsPerFrame2D, context);
                    _lastCameraId2D = (int)((SceneNode)nodeCamera).Id;

                    context.CurrentSortMode = renderer.SortMode;
                    context.CurrentLayer = renderer.Layer;
                }
                else
                {
                    context.ConstantsPerFrame3D.ViewProjection = vp;
                    context.ConstantsPerFrame3D.CameraPosition = ((SceneNode)nodeCamera).ToGlobal(GameEngine.Maths.Vector3.Zero);
                    context.ConstantBufferPerFrame3D.UpdateValue(ref context.ConstantsPerFrame3D, context);
                    _lastCameraId3D = (int)((SceneNode)nodeCamera).Id;
                }
            }

            if (!material.PrepareDraw(renderer, technique, context))
                return;

            if (material.Effect != null)
                if (!material.Effect.Apply(renderer, material, technique, context))
                    return;

            renderer.Draw(material, technique, context);
            context.CurrentSortMode = renderer.SortMode;
            context.CurrentLayer = layer;
        }
    }
}
