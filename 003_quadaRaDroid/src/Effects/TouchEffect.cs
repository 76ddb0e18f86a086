/*
 * Bridges Android touch, click and long-click events to up to three commands read from the Core
 * TouchEffect attached properties. OnAttached reads the commands once and subscribes only the
 * handlers whose command is set, working on Control or, when there is none, on Container.
 * OnDetached removes those subscriptions and clears the commands, and LongClickAdapter turns a
 * delegate into the Java listener Android needs for long presses.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using quadaRa.Core.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ResolutionGroupName(EffectConstants.Namespace)]
[assembly: ExportEffect(typeof(quadaRa.Droid.Effects.TouchEffect), nameof(quadaRa.Droid.Effects.TouchEffect))]

namespace quadaRa.Droid.Effects
{
    public class TouchEffect : PlatformEffect
    {
        private ICommand _tapCmd;
        private ICommand _touchCmd;
        private ICommand _longPressCmd;

        protected override void OnAttached()
        {
            var effect = Element.Effects.FirstOrDefault(x => x is Core.Effects.TouchEffect) as Core.Effects.TouchEffect;

            _touchCmd = Core.Effects.TouchEffect.GetTouchCommand(Element);
            _tapCmd = Core.Effects.TouchEffect.GetTapCommand(Element);
            _longPressCmd = Core.Effects.TouchEffect.GetLongPressCommand(Element);

            (Control ?? Container).SoundEffectsEnabled = true;

            if (_touchCmd != null) (Control ?? Container).Touch += OnTouch;
            if (_tapCmd != null){
                ( Control ?? Container ).Clickable = true;
                ( Control ?? Container ).Click += OnTap;
            }
            if (_longPressCmd != null)
            {
                (Control ?? Container).LongClickable = true;
                (Control ?? Container).SetOnLongClickListener(new LongClickAdapter(OnLongClick));
            }
        }

        private void OnTap(object sender, EventArgs e)
        {
            _tapCmd?.Execute(null);
        }

        private void OnTouch(object sender, View.TouchEventArgs args)
        {
            // Down maps to Down and Move to Move. Every other masked action, including Up,
            // Cancel and pointer events, maps to Up.
            Core.Effects.TouchState state = args.Event.ActionMasked == MotionEventActions.Down ? TouchState.Down :
                                            args.Event.ActionMasked == MotionEventActions.Move ? TouchState.Move : TouchState.Up;
            _touchCmd?.Execute(state);
            // With a tap command present the touch stays unhandled so Android still raises Click;
            // without one this handler consumes the touch.
            args.Handled = _tapCmd == null;
        }

        protected override void OnDetached()
        {
            // Any error while unsubscribing is swallowed, and in that case the command fields stay
            // set.
            try
            {
                // Unsubscribing is keyed on the command fields, so they must still hold what
                // OnAttached saw; clearing them first would leave the handlers attached.
                if (_touchCmd != null) ( Control ?? Container ).Touch -= OnTouch;
                if ( _tapCmd != null )  ( Control ?? Container ).Click -= OnTap;
                if (_longPressCmd != null) (Control ?? Container).SetOnLongClickListener(null);

                _tapCmd = null;
                _touchCmd = null;
                _longPressCmd = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the long-press command with the Forms element as its parameter; returning true
        /// consumes the long click so Android does not also raise a click, and returning false lets
        /// it continue.
        /// </summary>
        public bool OnLongClick(View v)
        {
            _longPressCmd?.Execute(Element);
            return _longPressCmd != null;
        }
    }

    class LongClickAdapter : Java.Lang.Object, View.IOnLongClickListener
    {
        Func<View, bool> _onLongClick;

        public LongClickAdapter(Func<View, bool> onLongClick)
        {
            _onLongClick = onLongClick;
        }

        public bool OnLongClick(View v)
        {
            return _onLongClick(v);
        }
    }
}
