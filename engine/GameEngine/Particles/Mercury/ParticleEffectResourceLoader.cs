// Effect file format (the original one is not in the code; this is a plain JSON file, read with System.Text.Json):
// {
//   "ForceAssetPrefix": "",                        optional, put before every texture name
//   "Emitters": [
//     { "Texture": "spark.png",                   texture file, relative to the effect file's folder
//       "Budget": 100,                            optional: max live particles; default: the loading option's
//                                                 MaxParticles shared among the emitters (100 without options)
//       "Term": 1.5, "ReleaseQuantity": 10, "ReleaseSpeed": 2.0, "ReleaseScale": 0.5,
//       "ReleaseColour": [1, 1, 1, 1],            r, g, b, a
//       "BillboardStyle": "FullyFacingCamera" }   or "AffectingRotation", "Cylindrical"
//   ]
// }
// Every emitter is a point emitter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Particles.Mercury.Emitters;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage.Obsolete;

namespace Torrarex.GameEngine.Particles.Mercury
{
    public class ParticleEffectLoadingOptions
    {
        public int MaxParticles { get; set; }
    }

    public class ParticleEffectResourcePackage
    {
        public ParticleEffectResourcePackage(ParticleEffect effect, string forceAssetPrefix)
        {
            Effect = effect;
            ForceAssetPrefix = forceAssetPrefix;
            // Example: emitters with budgets 50 and 33 give 83.
            MaxParticles = effect.Emitters.Sum(e => e.Budget);
        }

        // Particles the effect can have alive at once (the sum of the emitters' budgets).
        public int MaxParticles { get; }

        // The template; renderers draw deep copies of it.
        public ParticleEffect Effect { get; }

        public string ForceAssetPrefix { get; }
    }

    public class ParticleEffectResourceLoader : ResourceLoader<ParticleEffectResourcePackage>
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };

        public ParticleEffectResourceLoader() : base(FileManager.Current, EngineManagers.Resources) { }

        public override string TypeName => "ParticleEffect";

        protected override void LoadResource(string resourceFile, string id, string extension, object options, FileSource fileSource, Action<string, object> callback)
        {
            // The stream overload disposes the stream after reading it.
            FileManager.OpenStream(resourceFile, fileSource, OpenMode.Read, (fn, stream) =>
            {
                LoadResource(stream, id, extension, options, callback);
            });
        }

        protected override void LoadResource(Stream stream, string id, string extension, object options, Action<string, object> callback)
        {
            EffectFile file;
            using (stream)
            {
                // Keys match case-insensitively and enums are read from their names. A key missing
                // from an emitter keeps the EmitterFile default.
                file = JsonSerializer.Deserialize<EffectFile>(stream, JsonOptions);
            }

            // Options that are null or of any other type give 100.
            var maxParticles = (options as ParticleEffectLoadingOptions)?.MaxParticles ?? 100;
            // The budget is split evenly, rounding down. 100 over 3 emitters gives 33 each; an
            // empty list divides by 1. The outer Max keeps at least 1, so 2 particles over 5
            // emitters gives 1 each, and MaxParticles 0 also gives 1.
            var sharedBudget = Math.Max(1, maxParticles / Math.Max(1, file.Emitters.Count));

            var effect = new ParticleEffect();
            foreach (var e in file.Emitters)
            {
                // ReleaseColour needs at least four entries; entries past the fourth are ignored.
                var c = e.ReleaseColour;
                effect.Emitters.Add(new PointEmitter
                {
                    ParticleTexture = e.Texture,
                    ParticleTextureAssetGroup = ResourcePath.GetGroup(id),
                    ForceAssetPrefix = file.ForceAssetPrefix,
                    Budget = e.Budget > 0 ? e.Budget : sharedBudget,
                    Term = e.Term,
                    ReleaseQuantity = e.ReleaseQuantity,
                    ReleaseSpeed = e.ReleaseSpeed,
                    ReleaseScale = e.ReleaseScale,
                    ReleaseColour = new Color4(c[0], c[1], c[2], c[3]),
                    BillboardStyle = e.BillboardStyle
                });
            }

            // The callback may be null; the package is built either way.
            callback?.Invoke(id, new ParticleEffectResourcePackage(effect, file.ForceAssetPrefix));
        }

        // The template holds no device resources: the renderers' copies own the materials.
        protected override void UnloadResource(ParticleEffectResourcePackage resource)
        {
        }

        private class EffectFile
        {
            public string ForceAssetPrefix { get; set; }
            /// <summary>
            /// Without an "Emitters" key the effect has no emitters.
            /// </summary>
            public List<EmitterFile> Emitters { get; set; } = new List<EmitterFile>();
        }

        private class EmitterFile
        {
            public string Texture { get; set; }
            public int Budget { get; set; }
            /// <summary>
            /// Term, ReleaseQuantity, ReleaseScale and ReleaseColour take these defaults when their
            /// key is absent.
            /// </summary>
            public float Term { get; set; } = 1.0f;
            public int ReleaseQuantity { get; set; } = 1;
            public float ReleaseSpeed { get; set; }
            public float ReleaseScale { get; set; } = 1.0f;
            public float[] ReleaseColour { get; set; } = { 1.0f, 1.0f, 1.0f, 1.0f };
            /// <summary>
            /// Absent, this is the enum's zero value.
            /// </summary>
            public BillboardStyle BillboardStyle { get; set; }
        }
    }
}
