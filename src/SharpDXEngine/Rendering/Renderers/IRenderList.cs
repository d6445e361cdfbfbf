/*
 * Contract for a list that gathers renderer and scene-node pairs tagged by camera, draws them with
 * a shader technique, and can be emptied.
 */
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Scenes.Cameras;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Shaders;
using System.Diagnostics.CodeAnalysis;
using Torrarex.SharpDXEngine.Rendering.RenderLists;
using Torrarex.GameEngine.Scenes.Partitioning;

namespace Torrarex.SharpDXEngine.Rendering.RenderLists
{
    /// <summary>
    /// Keeps track of IRenderable.
    /// </summary>
    public interface IRenderList
    {        
        /// <summary>
        /// Draws the gathered entries using the given visitor, technique and device context.
        /// </summary>
        void Draw(IDefaultSceneGraphVisitor visitor, ShaderTechnique technique, RenderContext context);

        /// <summary>
        /// The cameraId records which camera the entry belongs to.
        /// </summary>
        void Add(IRenderer renderer, ISceneNode sceneNode, uint cameraId);
        
        void Clear();
    }
}
