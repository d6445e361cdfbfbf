/*
 * Builds the SharpDX and Windows-specific implementations behind the engine's abstract factory
 * interface: sound, text writing, geometry initialisation, resource packs, renderers, render
 * targets, GUI rendering and materials. Each method returns a new object. The switch-based methods
 * map an engine enum value to a concrete class and throw NotSupportedException for any value they
 * don't list. Creating a sound manager also registers the sound resource loader with the global
 * resource manager as a side effect.
 */
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Gui.Render;
using Torrarex.GameEngine.Gui.Render.RenderingSystems;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Rendering.RenderTargets;
using Torrarex.GameEngine.Rendering.RenderTargets.Settings;
using Torrarex.GameEngine.Resources;
using Torrarex.GameEngine.Rendering.Text;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Sounds;
using Torrarex.SharpDXEngine.Gui;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Geometry;
using Torrarex.SharpDXEngine.Rendering.Materials;
using Torrarex.SharpDXEngine.Rendering.Renderers;
using Torrarex.SharpDXEngine.Rendering.Renderers.Particles.Mercury;
using Torrarex.SharpDXEngine.Rendering.RenderTargets;
using Torrarex.SharpDXEngine.Rendering.Text;
using Torrarex.SharpDXEngine.Resources;
using Torrarex.SharpDXEngine.Sounds;
using Torrarex.Win10.Core.GameRender;
using Torrarex.Win10.Core.Utils;
using System;

namespace Torrarex.SharpDXEngine.Core
{
    public class SharpDXImplementationFactory : IImplementationFactory
    {        
        public ISoundManager NewSoundManager()
        {
            // Defaults to a 44100 Hz sample rate.
            return NewSoundManager(44100);
        }

        public ISoundManager NewSoundManager(int sampleRate)
        {
            ISoundManager manager = new XAudio2SoundManager(sampleRate);

            // The loader is registered on every call, so creating a second manager registers it
            // again; what that does depends on AddResourceLoader.
            EngineManagers.Resources.AddResourceLoader(
                new SoundResourceLoader(), 
                new string[]
                {
                    ".mp3",
                    ".wav",
                    ".midi",
                    ".aac",
                    ".adts",
                    ".m4a"
                });

            return manager;
        }

        public ITextWriterManager NewTextWriterManager()
        {
            return new DirectWriteTextWriterManager();
        }

        public Provider<object> NewGeometryProvider()
        {
            // The delegate initialises each provided object as geometry; an object that is not
            // IGeometry throws InvalidCastException.
            return new Provider<object>(true, delegate(object obj)
            {
                IGeometry geometryObj = (IGeometry)obj;
                geometryObj.Initialize();
            }, null);
        }

        public ResourcePack NewResourcePack()
        {
            ResourcePack pkg = new ResourcePack(EngineManagers.Resources);
            // The SharpDX loading handler is attached so that resources in this pack are loaded
            // through it.
            pkg.AddResourceHandler(SharpDXResoucePackHandlers.ResourceLoadingHandler);
            return pkg;
        }

        public IRenderer NewRenderer(RendererImplementationType type, ISceneNode sceneNode)
        {
            switch (type)
            {
                case RendererImplementationType.Custom:
                    {
                        // Custom renderers are always built around the CubeGeometry type.
                        return new CustomRenderer(typeof(CubeGeometry));
                    }
                case RendererImplementationType.Model:
                    {
                        return new ModelRenderer();
                    }
                case RendererImplementationType.Sprite:
                    {
                        return new SpriteRenderer();
                    }
                case RendererImplementationType.Sprite3D:
                    {
                        return new Sprite3DRenderer();
                    }
                case RendererImplementationType.Trail3D:
                    {
                        return new Trail3DRenderer();
                    }
                case RendererImplementationType.Trail2D:
                    {
                        return new Trail2DRenderer();
                    }
                default:
                    {
                        throw new NotSupportedException("Renderers of type " + type + " are not supported.");
                    }
            }
        }

        /// <summary>
        /// The device is cast with "as", so a device that is not a RenderDeviceManager reaches
        /// Initialize as null.
        /// </summary>
        public IRenderTarget NewRenderTarget<T>(RenderTargetTypes type, IRenderTargetSettings settings, T device) where T : class
        {            
            switch (type)
            {
                case RenderTargetTypes.SwapChainPanelBackBuffer:
                    {
                        // The settings must be back-buffer settings for IGameRenderer, or the cast
                        // throws.
                        SwapChainPanelBackBufferTarget renderTarget =
                            new SwapChainPanelBackBufferTarget(((IBackBufferRenderTargetSettings<IGameRenderer>)settings).Panel);
                        
                        renderTarget.Initialize(
                            device as RenderDeviceManager);

                        return renderTarget;
                    }
                case RenderTargetTypes.Texture2D:
                    {
                        // The size, resource path and mip level count all come from the settings.
                        Texture2DRenderTarget renderTarget = new Texture2DRenderTarget(settings.Width, settings.Height,
                            settings.ResourcePath, settings.MipMapLevels);

                        renderTarget.Initialize(
                           device as RenderDeviceManager);

                        return renderTarget;
                    }
                default:                
                    {                     
                        throw new NotSupportedException("RenderTarget of type " + type + " are not supported.");
                    }
            }
        }

        public IBackBufferRenderTargetSettings<T> NewBackBufferTargetSettings<T>(T panel) where T : class
        {
            return new BackBufferRenderTargetSettings<T>(panel);
        }

        /// <summary>
        /// A single mip level is the default.
        /// </summary>
        public IRenderTargetSettings NewTexture2DRenderTargetSettings(int width, int height, string resourcePath = "", int mipMapLevels = 1)
        {
            return new RenderTargetSettings(width, height, resourcePath, mipMapLevels);
        }

        public IGuiRenderManager NewGuiRenderManager(GuiRenderingSystemTypes renderingSystemType)
        {
            return new SdxGuiRenderManager(renderingSystemType);
        }

        /// <summary>
        /// Only quad particles are supported, sized for maxParticles.
        /// </summary>
        public IRenderer NewParticleRenderer(ParticleRendererImplementationType type, ISceneNode sceneNode, int maxParticles)
        {
            switch (type)
            {
                case ParticleRendererImplementationType.Quad:
                    {
                        return new QuadParticleRenderer(maxParticles);
                    }

                default:
                    {
                        throw new NotSupportedException("Group renderers of type " + type + " are not supported.");
                    }
            }
        }

        /// <summary>
        /// Three material kinds are mapped here; any other kind throws.
        /// </summary>
        public IMaterial NewMaterial(MaterialImplementationType type)
        {
            switch (type)
            {
                case MaterialImplementationType.Textured:
                    {
                        return new TexturedMaterial();
                    }
                case MaterialImplementationType.LightedTextured:
                    {
                        return new LightedTexturedMaterial();
                    }
                case MaterialImplementationType.Particle:
                    {
                        return new ParticleMaterial();
                    }
                default:
                    {
                        throw new NotSupportedException("Material type " + type + " is not supported.");
                    }
            }
        }
    }
}
