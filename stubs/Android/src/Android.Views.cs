// Stand-in for Android.Views and Android.Views.InputMethods of Mono.Android: View and ViewGroup
// (click, touch and long-click listeners, background, size, attachment to a window), TextureView and
// Surface (the video target), Window with its flags, MotionEvent, ViewConfiguration and
// InputMethodManager (records whether the soft keyboard is shown).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Views
{
    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2
    }

    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 0x1,
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        Immersive = 0x800,
        ImmersiveSticky = 0x1000
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 0xff
    }

    /// <summary>
    /// Here a MotionEvent cannot be created from outside the class and carries only an action,
    /// which stays Down; Android builds them with Obtain and gives coordinates.
    /// </summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        MotionEvent() { }

        public MotionEventActions Action { get; private set; }

        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
    }

    /// <summary>
    /// A view: its listeners, background and size. The stand-in draws nothing on a screen; a window
    /// attaches views and hands them input.
    /// </summary>
    public class View : Java.Lang.Object
    {
        IOnLongClickListener _longClickListener;

        public View(Context context) { Context = context; }

        public Context Context { get; }

        public ViewGroup Parent { get; internal set; }

        public Drawable Background { get; set; }

        public bool SoundEffectsEnabled { get; set; } = true;

        public bool Clickable { get; set; }

        public bool LongClickable { get; set; }

        public LayerType LayerType { get; private set; }

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;

        internal Window Window { get; private set; }

        public bool IsAttachedToWindow => Window != null;

        public IBinder WindowToken => Window?.Token;

        public event EventHandler Click;

        public event EventHandler<TouchEventArgs> Touch;

        public void SetOnLongClickListener(IOnLongClickListener listener)
        {
            _longClickListener = listener;
            if (listener != null) LongClickable = true;
        }

        /// <summary>
        /// Unlike Android, this stub ignores SoundEffectsEnabled and plays no click sound; it only
        /// raises Click when a handler is attached.
        /// </summary>
        public bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>A long press: the long-click listener gets it; true when it took it.</summary>
        public bool PerformLongClick() => _longClickListener?.OnLongClick(this) ?? false;

        public void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        /// <summary>
        /// ClearAnimation and Invalidate do nothing in this stub; on Android, Invalidate schedules
        /// a redraw that reaches OnDraw, and ClearAnimation cancels the view's animation.
        /// </summary>
        public void ClearAnimation() { }

        public void Invalidate() { }

        public void Layout(int l, int t, int r, int b)
        {
            var changed = r - l != Width || b - t != Height;
            (Left, Top, Right, Bottom) = (l, t, r, b);
            if (changed) OnSizeChanged(Width, Height);
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnSizeChanged(int w, int h) { }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        public virtual void Draw(Canvas canvas)
        {
            Background?.Draw(canvas);
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas) { }

        protected virtual void DispatchDraw(Canvas canvas) { }

        protected virtual void OnAttachedToWindow() { }

        protected virtual void OnDetachedFromWindow() { }

        internal virtual void DispatchAttachedToWindow(Window window)
        {
            Window = window;
            OnAttachedToWindow();
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            OnDetachedFromWindow();
            Window = null;
        }

        public interface IOnLongClickListener
        {
            bool OnLongClick(View v);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child)
        {
            if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent.");
            _children.Add(child);
            child.Parent = this;
            OnViewAdded(child);
            if (Window != null) child.DispatchAttachedToWindow(Window);
        }

        public void RemoveView(View child)
        {
            if (!_children.Remove(child)) return;
            if (Window != null) child.DispatchDetachedFromWindow();
            child.Parent = null;
            OnViewRemoved(child);
        }

        public virtual void OnViewAdded(View child) { }

        public virtual void OnViewRemoved(View child) { }

        protected override void DispatchDraw(Canvas canvas)
        {
            foreach (var child in _children.ToArray()) child.Draw(canvas);
        }

        internal override void DispatchAttachedToWindow(Window window)
        {
            base.DispatchAttachedToWindow(window);
            foreach (var child in _children.ToArray()) child.DispatchAttachedToWindow(window);
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in _children.ToArray()) child.DispatchDetachedFromWindow();
            base.DispatchDetachedFromWindow();
        }
    }

    /// <summary>
    /// A view showing a SurfaceTexture: once attached to a window it makes the texture and tells its
    /// listener; each frame rendered to the texture is reported as an update on the main thread.
    /// </summary>
    public class TextureView : View
    {
        public TextureView(Context context) : base(context) { }

        public ISurfaceTextureListener SurfaceTextureListener { get; set; }

        public SurfaceTexture SurfaceTexture { get; private set; }

        public bool IsAvailable => SurfaceTexture != null;

        /// <summary>
        /// This stub makes the SurfaceTexture as soon as the view is attached, at the size the view
        /// has then. Android makes it on the first hardware-accelerated draw, so there
        /// OnSurfaceTextureAvailable may come later.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            var texture = new SurfaceTexture(0);
            texture.SetDefaultBufferSize(Width, Height);
            texture.FrameAvailable += (s, e) => new Handler(Looper.MainLooper).Post(() => SurfaceTextureListener?.OnSurfaceTextureUpdated(texture));
            SurfaceTexture = texture;
            SurfaceTextureListener?.OnSurfaceTextureAvailable(texture, Width, Height);
        }

        protected override void OnDetachedFromWindow()
        {
            var texture = SurfaceTexture;
            SurfaceTexture = null;
            if (texture != null && (SurfaceTextureListener?.OnSurfaceTextureDestroyed(texture) ?? true))
                texture.Release();
            base.OnDetachedFromWindow();
        }

        protected override void OnSizeChanged(int w, int h)
        {
            if (SurfaceTexture == null) return;
            SurfaceTexture.SetDefaultBufferSize(w, h);
            SurfaceTextureListener?.OnSurfaceTextureSizeChanged(SurfaceTexture, w, h);
        }

        public interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);

            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);

            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);

            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }
    }

    /// <summary>
    /// A drawing surface on a SurfaceTexture; video decoders render their frames to it.
    /// </summary>
    public class Surface : Java.Lang.Object
    {
        readonly SurfaceTexture _surfaceTexture;

        public Surface(SurfaceTexture surfaceTexture) { _surfaceTexture = surfaceTexture; }

        public bool IsValid => !IsDisposed && !_surfaceTexture.IsReleased;

        public void Release() => Dispose();

        internal void RenderFrame(int width, int height)
        {
            if (IsValid) _surfaceTexture.OnFrame(width, height);
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        AllowLockWhileScreenOn = 0x1,
        KeepScreenOn = 0x80,
        LayoutNoLimits = 0x200,
        Fullscreen = 0x400,
        ForceNotFullscreen = 0x800,
        ShowWhenLocked = 0x80000,
        TurnScreenOn = 0x200000,
        DismissKeyguard = 0x400000
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; set; }
    }

    /// <summary>
    /// An activity's window: its flags and its views (DecorView holds the content).
    /// </summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            Context = context;
            DecorView = new ViewGroup(context);
        }

        public Context Context { get; }

        internal IBinder Token { get; } = new Binder();

        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public View DecorView { get; }

        public View CurrentFocus { get; internal set; }

        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;

        /// <summary>
        /// The window goes away with its activity: its views are detached.
        /// </summary>
        internal void Remove()
        {
            if (DecorView.IsAttachedToWindow) DecorView.DispatchDetachedFromWindow();
        }

        /// <summary>
        /// Shows the view as the window's content, attached to the window.
        /// </summary>
        public void SetContentView(View view)
        {
            // Here the content view becomes a direct child of DecorView; on Android it goes into a
            // content frame inside DecorView, so its Parent differs.
            var decor = (ViewGroup)DecorView;
            while (decor.ChildCount > 0) decor.RemoveView(decor.GetChildAt(0));
            if (!decor.IsAttachedToWindow) decor.DispatchAttachedToWindow(this);
            decor.AddView(view);
        }
    }

    public sealed class ViewConfiguration : Java.Lang.Object
    {
        ViewConfiguration() { }

        public static ViewConfiguration Get(Context context) => new ViewConfiguration();

        /// <summary>
        /// The stand-in device has on-screen navigation keys, no hardware menu key.
        /// </summary>
        public bool HasPermanentMenuKey => false;
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2
    }

    /// <summary>
    /// The soft keyboard: records whether it is shown.
    /// </summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }

        /// <summary>Stand-in: whether the soft keyboard is shown.</summary>
        public bool IsSoftInputShown { get; private set; }

        /// <summary>
        /// Flags are ignored, and the only check is the view's window token; Android also requires
        /// the view to be the focused one served by the input method.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            if (view?.WindowToken == null) return false;
            IsSoftInputShown = true;
            return true;
        }

        /// <summary>
        /// Flags are ignored in this stub: with ImplicitOnly, Android keeps a keyboard that was
        /// shown explicitly, while here it is always hidden.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            if (windowToken == null || !IsSoftInputShown) return false;
            IsSoftInputShown = false;
            return true;
        }
    }
}
