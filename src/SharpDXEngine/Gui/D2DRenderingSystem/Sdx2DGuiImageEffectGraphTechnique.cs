/*
 * Draws a Direct2D image through a small effect graph whose drawn node is a Premultiply effect,
 * and places it on screen with a scale, flip and offset transform. Update feeds the image into
 * that node, UpdateTransform stores the placement, and Draw applies that placement only for its
 * single DrawImage call. Update and UpdateTransform must run before Draw so the effect has an
 * input and the transform is set.
 */
using System;
using System.Collections.Generic;
using Torrarex.GameEngine.Gui;
using Torrarex.GameEngine.Maths;
using Torrarex.SharpDXEngine.Core;
using SharpDX;
using Effect = SharpDX.Direct2D1.Effect;
using Vector2 = Torrarex.GameEngine.Maths.Vector2;
using RectangleF = SharpDX.RectangleF;

namespace Torrarex.SharpDXEngine.Gui.D2DRenderingSystem
{
    public class Sdx2DGuiImageEffectGraphTechnique : IDisposable
    {
        #region Fields

        private readonly SharpDX.Direct2D1.DeviceContext _context;
        /// <summary>
        /// Effects created on the given context and looked up by name.
        /// </summary>
        private SortedDictionary<EffectsNames, Effect> _effectsList;
        private readonly Effect _effectGraph;
        private SharpDX.Matrix3x2 _transform;

        #endregion

        public Sdx2DGuiImageEffectGraphTechnique(SharpDX.Direct2D1.DeviceContext context)
        {
            _context = context;

            _effectsList = new SortedDictionary<EffectsNames, Effect>
            {
                {EffectsNames.Premultiplied, new SharpDX.Direct2D1.Effects.Premultiply(context)},
                {EffectsNames.GaussianBlur, new SharpDX.Direct2D1.Effects.GaussianBlur(context)}
            };

            // The Premultiply effect is the node whose output Draw renders.
            _effectGraph = _effectsList[EffectsNames.Premultiplied];
        }

        public void Update(SharpDX.Direct2D1.Image image)
        {
            // Input slot 0 of the Premultiply effect receives the image, and Cached asks Direct2D
            // to keep the effect output between draws.
            _effectsList[EffectsNames.Premultiplied].SetInput(0, image, true);
            _effectsList[EffectsNames.Premultiplied].Cached = true;
        }

        public void UpdateTransform(RectangleF rect, Vector2 scale, float flipX, float flipY)
        {
            _transform.M11 = scale.X * flipX;
            _transform.M12 = 0.0f;
            _transform.M21 = 0.0f;
            _transform.M22 = scale.Y * flipY;

            // A negative X scale mirrors around the origin, so the offset moves to the right edge
            // to keep the image inside rect. For example, Left 100, Width 50 and flip -1 give M11
            // -1 and M31 150, which maps local x 0 to 150 and x 50 to 100.
            _transform.M31 = _transform.M11 < 0.0f ? rect.Left + rect.Width : rect.Left;
            _transform.M32 = _transform.M22 < 0.0f ? rect.Top + rect.Height : rect.Top;
        }

        public void Draw()
        {
            _context.Transform = _transform;
            _context.DrawImage(_effectGraph.Output);
            // Resetting to identity keeps this placement from carrying over into later draws on
            // the shared context.
            _context.Transform = SharpDX.Matrix3x2.Identity;
        }

        public void Dispose()
        {
            // dispose

            ContainersUtils.ExecuteDispose(_effectsList.GetEnumerator());

            _effectsList.Clear();
            _effectsList = null;
        }
    }
}
