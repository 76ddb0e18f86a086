using System.Linq;
using Xamarin.Forms;

namespace quadaRa.Core.Effects
{
    /// <summary>
    /// Attached property that adds or removes a blur effect on a view.
    /// </summary>
    public static class ViewBlur
    {
        /// <summary>
        /// The blur amount property that defines how blurred it will be. Any number greater than 0 will generate a blur effect.
        /// </summary>
        public static readonly BindableProperty BlurAmountProperty = BindableProperty.CreateAttached("BlurAmount", typeof(double), typeof(ViewBlur), 0d, propertyChanged: OnBlurAmountChanged);

        /// <summary>
        /// Called when the blur amount property changes. If the blur amount is greater than 0, it will attempt to add a blur effect
        /// to the view. If the blur amount is equal to 0, it will attempt to remove the blur effect.
        /// </summary>
        private static void OnBlurAmountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Only View has an Effects collection, so the property does nothing on other
            // bindables.
            if (!(bindable is View view))
            {
                return;
            }

            // Only the presence of the effect changes here: going from 5 to 10 adds nothing new,
            // and the amount itself is left for the platform side to read.
            double blurAmount = (double)newValue;

            var blurEffect = view.Effects.FirstOrDefault(e => e is ViewBlurEffect);

            // The null check keeps repeated positive values from stacking a second effect.
            if (blurAmount > 0 && blurEffect is null)
            {
                view.Effects.Add(new ViewBlurEffect());
            }
            else if (blurAmount == 0 && blurEffect != null)
            {
                view.Effects.Remove(blurEffect);
            }
        }

        /// <summary>
        /// Gets the value of the <see cref="BlurAmountProperty"/> attached property from any view that defines it. If the view hasn't defined it, it
        /// will simply return 0.
        /// </summary>
        public static double GetBlurAmount(BindableObject view)
        {
            return (double)view.GetValue(BlurAmountProperty);
        }

        /// <summary>
        /// Sets the <see cref="BlurAmountProperty"/> attached property value for any view that supports the class.
        /// </summary>
        public static void SetBlurAmount(BindableObject view, double amount)
        {
            view.SetValue(BlurAmountProperty, amount);
        }
    }

    /// <summary>
    /// Routing Effect that supports blurred being set on a view.
    /// </summary>
    public class ViewBlurEffect : RoutingEffect
    {
        /// <summary>
        /// Namespace prefix used to resolve the platform effect.
        /// </summary>
        public const string EffectNamespace = "meltenex_Effects";

        public ViewBlurEffect()
            : base(EffectNamespace + ".ViewBlurEffect")
        {

        }

    }
}
