// Stand-in for SharpDX 4 (not the real library): the built-in Direct2D effects the code creates. They keep
// their inputs (see Effect); nothing is computed.
namespace SharpDX.Direct2D1.Effects
{
    public class GaussianBlur : Effect
    {
        /// <summary>
        /// The context is ignored in this stub; SharpDX creates the effect on it.
        /// </summary>
        public GaussianBlur(DeviceContext context)
        {
        }
    }

    public class Premultiply : Effect
    {
        public Premultiply(DeviceContext context)
        {
        }
    }
}
