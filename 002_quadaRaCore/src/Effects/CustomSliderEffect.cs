using Xamarin.Forms;

namespace quadaRa.Core.Effects
{
    public class CustomSliderEffect : RoutingEffect
    {
        /// <summary>
        /// The resolved id is "quadaRa.Core.Effects.CustomSliderEffect"; the platform effect must
        /// be exported under this exact name.
        /// </summary>
        public CustomSliderEffect() : base($"{EffectConstants.Namespace}.{nameof(CustomSliderEffect)}")
        {
        }
    }
}
