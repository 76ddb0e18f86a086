/*
 * Routing effect that stores tap, touch and long-press ICommands as attached properties on any
 * BindableObject. Each command has static Get/Set helpers that read and write the view directly,
 * plus an instance property that forwards to the Element the effect is attached to. Until the
 * effect is attached, those instance getters return null and their setters drop the value.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace quadaRa.Core.Effects
{
    public class TouchEffect : RoutingEffect
    {
        /// <summary>
        /// Resolves to "quadaRa.Core.Effects.TouchEffect"; a platform effect must be exported under
        /// that id.
        /// </summary>
        public TouchEffect() : base($"{EffectConstants.Namespace}.{nameof(TouchEffect)}")
        {
        }

        /// <summary>
        /// No command is set by default, so GetTapCommand returns null until a value is assigned.
        /// </summary>
        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.CreateAttached(
                "TapCommand",
                typeof(ICommand),
                typeof(TouchEffect),
                null);

        /// <summary>
        /// Reads and writes the attached value on Element, so the effect instance and the view
        /// share one value.
        /// </summary>
        public ICommand TapCommand
        {
            get
            {
                if (!IsAttached)
                    return null;
                return GetTapCommand(Element);
            }
            set
            {
                // A value set before attachment is discarded, not stored for later; set it on the
                // view via SetTapCommand instead.
                if (IsAttached)
                    SetTapCommand(Element, value);
            }
        }

        public static ICommand GetTapCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(TapCommandProperty);
        }

        public static void SetTapCommand(BindableObject view, ICommand cmd)
        {
            view.SetValue(TapCommandProperty, cmd);
        }

        /// <summary>
        /// Same shape as TapCommandProperty, stored under its own key so all three commands are
        /// independent.
        /// </summary>
        public static readonly BindableProperty TouchCommandProperty =
            BindableProperty.CreateAttached(
                "TouchCommand",
                typeof(ICommand),
                typeof(TouchEffect),
                null);

        public ICommand TouchCommand
        {
            get
            {
                if (!IsAttached)
                    return null;
                return GetTouchCommand(Element);
            }
            set
            {
                if (IsAttached)
                    SetTouchCommand(Element, value);
            }
        }

        public static ICommand GetTouchCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(TouchCommandProperty);
        }

        public static void SetTouchCommand(BindableObject view, ICommand cmd)
        {
            view.SetValue(TouchCommandProperty, cmd);
        }

        /// <summary>
        /// Defaults to null like the other two; an unset value reads back as null.
        /// </summary>
        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached(
                "LongPressCommand",
                typeof(ICommand),
                typeof(TouchEffect),
                null);

        public ICommand LongPressCommand
        {
            get
            {
                if (!IsAttached)
                    return null;
                return GetLongPressCommand(Element);
            }
            set
            {
                if (IsAttached)
                    SetLongPressCommand(Element, value);
            }
        }

        public static ICommand GetLongPressCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(LongPressCommandProperty);
        }

        public static void SetLongPressCommand(BindableObject view, ICommand cmd)
        {
            view.SetValue(LongPressCommandProperty, cmd);
        }
    }
}
