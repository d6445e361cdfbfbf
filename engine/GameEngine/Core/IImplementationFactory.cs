/*
 * Contract a rendering backend implements so the engine can build its managers, renderers,
 * materials and render targets without knowing the backend's types. Game.Initialize calls the
 * sound, geometry and GUI factory methods once each while it fills EngineManagers.
 */
using Torrarex.GameEngine.Gui.Render;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Rendering.RenderTargets;
using Torrarex.GameEngine.Rendering.RenderTargets.Settings;
using Torrarex.GameEngine.Resources;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Sounds;

namespace Torrarex.GameEngine.Core
{
    /// <summary>
    /// Creates the backend's managers, renderers, materials and render targets.
    /// </summary>
    public interface IImplementationFactory
    {
        ISoundManager NewSoundManager(int sampleRate);

        /// <summary>
        /// Game.Initialize stores the result as EngineManagers.GeometryProvider and clears it when
        /// the game is disposed.
        /// </summary>
        Provider<object> NewGeometryProvider();

        ResourcePack NewResourcePack();

        IRenderer NewRenderer(RendererImplementationType type, ISceneNode sceneNode);

        /// <summary>
        /// The device type is left generic, constrained to reference types, so each backend passes
        /// its own device object.
        /// </summary>
        IRenderTarget NewRenderTarget<T>(RenderTargetTypes type, IRenderTargetSettings settings, T device) where T : class;

        IBackBufferRenderTargetSettings<T> NewBackBufferTargetSettings<T>(T panel) where T : class;

        IRenderTargetSettings NewTexture2DRenderTargetSettings(int width, int height, string resourcePath = "", int mipMapLevels = 1);

        /// <summary>
        /// Game.Initialize calls Initialize on the result with the scene and render manager right
        /// after creating it.
        /// </summary>
        IGuiRenderManager NewGuiRenderManager(GuiRenderingSystemTypes renderingSystemType);

        IRenderer NewParticleRenderer(ParticleRendererImplementationType type, ISceneNode sceneNode, int maxParticles);

        IMaterial NewMaterial(MaterialImplementationType type);
    }
}
