/*
 * Chooses which scene lights affect a material and packs them, with the ambient term, into a
 * dynamic constant buffer that shaders read through Buffer. UpdateForMaterial fills up to three
 * slots from SceneLights, in list order, using the material's light mask. UpdateConstants then
 * rebuilds the constant data from those slots and uploads it. A material that is not lit, or has
 * lighting disabled, returns early and leaves the slots and the buffer as they were after the last
 * update.
 */
namespace Torrarex.SharpDXEngine.Rendering.Lights
{
    using System;
    using System.Collections.Generic;
    using GameEngine.Maths;
    using GameEngine.Rendering;
    using Core;
    using Shaders;
    using SharpDX.Direct3D11;
    using Win10.Core.Utils;
    using Buffer = SharpDX.Direct3D11.Buffer;

    public class LightCollection : FinalizerDisposableComponent, ILightCollection
    {
        public Color3 AmbientColor { get; set; }
        public float AmbientPower { get; set; }

        public List<ILight> SceneLights { get; private set; }

        public ILight[] ActiveLights { get; private set; }

        private DynamicConstantBuffer<BasicLightConstants> DynamicBuffer;
        private BasicLightConstants ConstantsData;

        public Buffer Buffer { get { return DynamicBuffer.Buffer; } }

        public LightCollection()
        {
            // There are three slots because UpdateConstants fills the three light groups in
            // BasicLightConstants by index.
            this.ActiveLights = new ILight[3];
            this.SceneLights = new List<ILight>();

            this.DynamicBuffer = this.ToDispose(new DynamicConstantBuffer<BasicLightConstants>());
        }

        public void UpdateForMaterial(IMaterial material, RenderContext context)
        {
            var lightedMaterial = material as ILightedMaterial;
            if (lightedMaterial == null)
                return;

            if (!lightedMaterial.LightingEnabled)
                return;

            // Clear the slots first so lights chosen for a previous material never carry over when
            // fewer than three match this mask.
            for (int i = 0; i < this.ActiveLights.Length; ++i)
                this.ActiveLights[i] = null;

            int found = 0;
            foreach (var light in this.SceneLights)
            {
                if (lightedMaterial.LightMask.LightEnabled(light.LightId))
                    this.ActiveLights[found++] = light;

                // The check comes after the insert, so the loop stops as soon as the third slot is
                // filled. With five matching lights, only the first three in SceneLights are used.
                if (found >= this.ActiveLights.Length)
                    break;
            }

            this.UpdateConstants(context);
        }

        private void UpdateConstants(RenderContext context)
        {
            // A fresh constants value on each call means an empty slot, or one holding a light
            // that is not an IDirectionalLight, contributes default values rather than stale ones.
            this.ConstantsData = new BasicLightConstants();
            // Ambient color is scaled by its power: color (0.5, 0.5, 0.5) with power 2 gives (1,
            // 1, 1).
            this.ConstantsData.AmbientColor = Vector3.Multiply(this.AmbientColor.ToVector3(), this.AmbientPower);
            
            var directionalLight = this.ActiveLights[0] as IDirectionalLight;
            if (directionalLight != null)
            {
                // Each color channel is multiplied by the power, so diffuse (1, 0.5, 0) with
                // DiffusePower 2 becomes (2, 1, 0).
                this.ConstantsData.LightDiffuseColor1 = new Vector3(
                    directionalLight.DiffuseColor.Red * directionalLight.DiffusePower,
                    directionalLight.DiffuseColor.Green * directionalLight.DiffusePower,
                    directionalLight.DiffuseColor.Blue * directionalLight.DiffusePower);
                // TransformNormal applies the light's scene rotation and scale but not its
                // translation. The following Normalize restores unit length if the transform
                // scales.
                this.ConstantsData.LightDirection1 = Vector3.TransformNormal(directionalLight.Direction, directionalLight.SceneTransform);
                this.ConstantsData.LightDirection1.Normalize();
                this.ConstantsData.LightSpecularColor1 = new Vector3(
                    directionalLight.SpecularColor.Red * directionalLight.SpecularPower,
                    directionalLight.SpecularColor.Green * directionalLight.SpecularPower,
                    directionalLight.SpecularColor.Blue * directionalLight.SpecularPower);
            }
            // Slots two and three repeat the same packing into their own fields.
            directionalLight = this.ActiveLights[1] as IDirectionalLight;
            if (directionalLight != null)
            {
                this.ConstantsData.LightDiffuseColor2 = new Vector3(
                    directionalLight.DiffuseColor.Red * directionalLight.DiffusePower,
                    directionalLight.DiffuseColor.Green * directionalLight.DiffusePower,
                    directionalLight.DiffuseColor.Blue * directionalLight.DiffusePower);
                this.ConstantsData.LightDirection2 = Vector3.TransformNormal(directionalLight.Direction, directionalLight.SceneTransform);
                this.ConstantsData.LightDirection2.Normalize();
                this.ConstantsData.LightSpecularColor2 = new Vector3(
                    directionalLight.SpecularColor.Red * directionalLight.SpecularPower,
                    directionalLight.SpecularColor.Green * directionalLight.SpecularPower,
                    directionalLight.SpecularColor.Blue * directionalLight.SpecularPower);
            }
            directionalLight = this.ActiveLights[2] as IDirectionalLight;
            if (directionalLight != null)
            {
                this.ConstantsData.LightDiffuseColor3 = new Vector3(
                    directionalLight.DiffuseColor.Red * directionalLight.DiffusePower,
                    directionalLight.DiffuseColor.Green * directionalLight.DiffusePower,
                    directionalLight.DiffuseColor.Blue * directionalLight.DiffusePower);
                this.ConstantsData.LightDirection3 = Vector3.TransformNormal(directionalLight.Direction, directionalLight.SceneTransform);
                this.ConstantsData.LightDirection3.Normalize();
                this.ConstantsData.LightSpecularColor3 = new Vector3(
                    directionalLight.SpecularColor.Red * directionalLight.SpecularPower,
                    directionalLight.SpecularColor.Green * directionalLight.SpecularPower,
                    directionalLight.SpecularColor.Blue * directionalLight.SpecularPower);
            }

            // Uploads the rebuilt data to the GPU buffer through the render context.
            this.DynamicBuffer.UpdateValue(ref this.ConstantsData, context);
        }
    }
}
