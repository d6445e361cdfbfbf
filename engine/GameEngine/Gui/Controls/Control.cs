/*
 * Base GUI element whose position, size and look sit in fields behind setters that mark the
 * control dirty only when a value really changes. The GUI render manager reads and clears that
 * flag to decide whether to redraw. Subclasses register themselves as their single render request
 * and load textures or fonts through LoadResource. GetRenderRequests holds the request back while
 * any load is pending, and each finished load marks the control dirty again so it gets drawn.
 */
using System.Collections.Generic;
using System.Threading;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Gui.RenderRequests;
using Torrarex.GameEngine.Maths;
using Torrarex.Win10.Core.Storage.Obsolete;

namespace Torrarex.GameEngine.Gui.Controls
{
    /// <summary>
    /// A control: a rectangle on screen in pixels (X, Y = top-left corner, y down).
    /// The plain control draws nothing; subclasses are their own render request.
    /// </summary>
    public class Control : IControl
    {
        /// <summary>
        /// Shared by all controls and raised atomically, so controls made on different threads get
        /// distinct ids, e.g. the first is "GuiControl1".
        /// </summary>
        private static int _lastId;
        /// <summary>
        /// One empty list shared by every control that has no request or is still loading; nothing
        /// may be added to it, or every such control would see the change.
        /// </summary>
        private static readonly List<IRenderRequest> NoRequests = new List<IRenderRequest>();

        private float _x, _y, _width, _height, _alpha = 1.0f, _disabledBrightness = -0.5f;
        private bool _disabled;
        private Rendering.BlendMode _blendMode = Rendering.BlendMode.AlphaBlend;
        /// <summary>
        /// Counts LoadResource calls whose completion callback has not run yet; changed only
        /// through Interlocked so increments and decrements are not lost.
        /// </summary>
        private int _pendingResources;
        private List<IRenderRequest> _requests = NoRequests;

        public Control()
        {
            Id = "GuiControl" + Interlocked.Increment(ref _lastId);
            // Starts dirty so the first GUI draw picks up a new control even if no property is
            // ever set.
            Dirty = true;
        }

        public string Id { get; }

        public bool Dirty { get; set; }

        public float X { get { return _x; } set { Set(ref _x, value); } }
        public float Y { get { return _y; } set { Set(ref _y, value); } }
        public float Width { get { return _width; } set { Set(ref _width, value); } }
        public float Height { get { return _height; } set { Set(ref _height, value); } }
        public float Alpha { get { return _alpha; } set { Set(ref _alpha, value); } }
        public bool Disabled { get { return _disabled; } set { Set(ref _disabled, value); } }
        public float DisabledBrightness { get { return _disabledBrightness; } set { Set(ref _disabledBrightness, value); } }
        public Rendering.BlendMode BlendMode { get { return _blendMode; } set { Set(ref _blendMode, value); } }

        public BoundingBox BoundingBox
        {
            // Example: X 10, Y 20, Width 100, Height 50 gives a box from (10, 20, 0) to (110, 70,
            // 0).
            get { return new BoundingBox(X, Y, 0.0f, X + Width, Y + Height, 0.0f); }
            set
            {
                // Goes through the property setters, so only the fields that really change mark
                // the control dirty.
                X = value.Minimum.X;
                Y = value.Minimum.Y;
                Width = value.Maximum.X - value.Minimum.X;
                Height = value.Maximum.Y - value.Minimum.Y;
            }
        }

        // Scales the unit quad (centred on the origin) to the control and moves it to the control's centre.
        public virtual Matrix World
        {
            // Example: X 10, Y 20, Width 100, Height 50 scales by 100 by 50 and puts the
            // translation (60, 45) in M41 and M42.
            get { return new Matrix { M11 = Width, M22 = Height, M33 = 1.0f, M44 = 1.0f, M41 = X + Width * 0.5f, M42 = Y + Height * 0.5f }; }
        }

        // Nothing is drawn until the resources the control asked for are loaded.
        public List<IRenderRequest> GetRenderRequests()
        {
            return _pendingResources == 0 ? _requests : NoRequests;
        }

        protected void SetRequest(IRenderRequest request)
        {
            // A fresh list keeps the shared NoRequests list untouched.
            _requests = new List<IRenderRequest> { request };
        }

        protected void LoadResource(string path)
        {
            // Raised before the call, so a callback that fires at once inside CreateResource
            // cannot push the count below zero.
            Interlocked.Increment(ref _pendingResources);
            try
            {
                EngineManagers.Resources.CreateResource(path, FileSource.Asset, (id, handle) =>
                {
                    // The callback's arguments are ignored. Marking the control dirty makes the
                    // manager redraw, and the request shows once the count is back to zero.
                    Interlocked.Decrement(ref _pendingResources);
                    Dirty = true;
                });
            }
            catch
            {
                // Undoes the increment when CreateResource throws; otherwise the control would
                // stay hidden for good.
                Interlocked.Decrement(ref _pendingResources);
                throw;
            }
        }

        protected void Set<T>(ref T field, T value)
        {
            // Assigning an equal value leaves Dirty alone and so causes no redraw.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                Dirty = true;
            }
        }
    }
}
