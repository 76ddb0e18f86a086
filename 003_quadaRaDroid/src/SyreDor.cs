using System;
using Android.Content;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using quadaRa.Core.Services;

namespace quadaRa.Droid
{
    /// <summary>
    /// The app's views container: views are looked up by device and orientation (the Core
    /// container), and Android intents for view models are built from that same lookup.
    /// </summary>
    public class SyreDor : AbstractViewContainer, IMvxAndroidViewsContainer
    {
        private readonly AndroidViews _androidViews;

        public SyreDor(Context applicationContext)
        {
            _androidViews = new AndroidViews(applicationContext, this);
        }

        public IMvxViewModel Load(Intent intent, IMvxBundle savedState) => _androidViews.Load(intent, savedState);

        public IMvxViewModel Load(Intent intent, IMvxBundle savedState, Type viewModelTypeHint) => _androidViews.Load(intent, savedState, viewModelTypeHint);

        public Intent GetIntentFor(MvxViewModelRequest request) => _androidViews.GetIntentFor(request);

        public (Intent intent, int key) GetIntentWithKeyFor(IMvxViewModel existingViewModelToUse, MvxViewModelRequest request) =>
            _androidViews.GetIntentWithKeyFor(existingViewModelToUse, request);

        public void RemoveSubViewModelWithKey(int key) => _androidViews.RemoveSubViewModelWithKey(key);

        /// <summary>
        /// MvvmCross' intent handling, finding the view of a view model in the outer container.
        /// </summary>
        private class AndroidViews : MvxAndroidViewsContainer
        {
            private readonly SyreDor _views;

            public AndroidViews(Context applicationContext, SyreDor views) : base(applicationContext)
            {
                _views = views;
            }

            public override Type GetViewType(Type viewModelType) => _views.GetViewType(viewModelType);
        }
    }
}
