using Xamarin.Forms;

namespace quadaRa.Core.Effects
{
    public class UnderlineEffect : RoutingEffect
    {
        /// <summary>
        /// The resolved id is "quadaRa.Core.Effects.UnderlineEffect".
        /// </summary>
        public UnderlineEffect() : base($"{EffectConstants.Namespace}.{nameof(UnderlineEffect)}")
        {
        }
    }
}
