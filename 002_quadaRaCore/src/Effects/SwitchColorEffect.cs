using Xamarin.Forms;

namespace quadaRa.Core.Effects
{
    public class SwitchColorEffect : RoutingEffect
    {
        /// <summary>
        /// The resolved id is "quadaRa.Core.Effects.SwitchColorEffect".
        /// </summary>
        public SwitchColorEffect() : base($"{EffectConstants.Namespace}.{nameof(SwitchColorEffect)}")
        {
        }
    }
}
