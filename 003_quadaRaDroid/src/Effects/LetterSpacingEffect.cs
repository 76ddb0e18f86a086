/*
 * Applies the spacing value from the shared Core LetterSpacingEffect to the native TextView,
 * dividing it by ten, and OnAttached saves the view's earlier spacing so OnDetached can set
 * spacing from that saved value.
 */
using System.Linq;
using Android.OS;
using Android.Widget;
using quadaRa.Core.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(quadaRa.Droid.Effects.LetterSpacingEffect), nameof(quadaRa.Droid.Effects.LetterSpacingEffect))]

namespace quadaRa.Droid.Effects
{
    public class LetterSpacingEffect : PlatformEffect
    {
        float _letterSpacing;
        float _defaultLetterSpacing;

        protected override void OnAttached()
        {
            var effect = Element.Effects.FirstOrDefault(x => x is Core.Effects.LetterSpacingEffect) as Core.Effects.LetterSpacingEffect;

            if (effect == null) { return; }

            _letterSpacing = Core.Effects.LetterSpacingEffect.GetLetterSpacing(Element);

            // TextView.LetterSpacing exists only from API 21, so on older devices the value is
            // stored but nothing changes on screen.
            if ((int)Build.VERSION.SdkInt < 21) { return; }
            if (!(Control is TextView)) { return; }

            var text = Control as TextView;

            _defaultLetterSpacing = text.LetterSpacing;
            // Android measures this in ems, so an attached value of 5 becomes 0.5 em.
            text.LetterSpacing = _letterSpacing / 10;
        }

        protected override void OnDetached()
        {
            if ((int)Build.VERSION.SdkInt < 21) { return; }
            if (!(Control is TextView)) { return; }

            var text = Control as TextView;
            // The native view may already be disposed when the effect detaches; that exception is
            // swallowed.
            try
            {
                text.LetterSpacing = _defaultLetterSpacing / 10;
            }
            catch (System.ObjectDisposedException)
            {
            }
        }
    }
}
