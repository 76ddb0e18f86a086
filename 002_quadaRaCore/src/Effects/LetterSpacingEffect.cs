/*
 * Routing effect that also defines a float LetterSpacing attached property, so a view can carry a
 * spacing value alongside the effect; views that never set it read 0.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Effects
{
    public class LetterSpacingEffect : RoutingEffect
    {
        public static readonly BindableProperty LetterSpacingProperty = BindableProperty.CreateAttached(
            "LetterSpacing",
            typeof(float),
            typeof(LetterSpacingEffect),
            0.0f);

        /// <summary>
        /// The resolved id is "quadaRa.Core.Effects.LetterSpacingEffect"; the platform effect must
        /// be exported under it.
        /// </summary>
        public LetterSpacingEffect() : base($"{EffectConstants.Namespace}.{nameof(LetterSpacingEffect)}")
        {
        }

        /// <summary>
        /// The unboxing cast matches the float type the property was declared with; it throws if
        /// view is null.
        /// </summary>
        public static float GetLetterSpacing(BindableObject view) => (float)view.GetValue(LetterSpacingProperty);

        public static void SetLetterSpacing(BindableObject view, float spacing) =>
            view.SetValue(LetterSpacingProperty, spacing);
    }
}
