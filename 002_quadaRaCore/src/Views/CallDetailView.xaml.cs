/*
 * Hosts video playback for a call detail view model and keeps only one player active at a time.
 * The active player's subscriptions sit in a serial slot, so switching players through
 * ResetToMainPlayer or UsePlayer first disposes the previous player's subscriptions and then
 * builds new ones. Other subscriptions handed in through DisposeMeToo are cleared whenever a new
 * view model is bound, and Dispose releases both containers.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;

using MvvmCross;
using MvvmCross.Base;

using Octane.Xamarin.Forms.VideoPlayer;

using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views
{
    public partial class CallDetailView : ContentView, IDisposer
    {
        /// <summary>
        /// Cleared, not disposed, on each new view model, so the same view can be rebound and
        /// reused.
        /// </summary>
        private readonly CompositeDisposable _detailDisposables = new CompositeDisposable();
        /// <summary>
        /// Assigning a new value, or null, disposes whatever the slot held before.
        /// </summary>
        private readonly SerialDisposable _mainPlayerDisposable = new SerialDisposable();
        /// <summary>
        /// Compared by reference so that switching to the player already in use does nothing.
        /// </summary>
        private VideoPlayer _currentPlayer;

        public CallDetailView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // A failed layout is logged and swallowed, so the view still exists but its XAML
                // elements may be unset.
                Mvx.IoCProvider.Resolve<Services.Logger.ILogger>().LogException(ex);
            }
        }

        public CallDetailViewModel ViewModel { get; private set; }

        public void Dispose()
        {
            _mainPlayerDisposable.Dispose();
            _detailDisposables.Dispose();
        }

        public bool IsDisposed => _detailDisposables.IsDisposed || _mainPlayerDisposable.IsDisposed;

        public void DisposeMeToo(IDisposable disposable)
        {
            _detailDisposables.Add(disposable);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other binding context is ignored and leaves the previous ViewModel in place.
            if (BindingContext is CallDetailViewModel viewModel)
            {
                ViewModel = viewModel;
                FullscreenCommand = viewModel.FullscreenCommand;
                // FullscreenCommand has no change notification of its own, so bindings are told
                // about the new value here.
                OnPropertyChanged(nameof(FullscreenCommand));
                // After Dispose nothing is cleared or rebuilt.
                if (_detailDisposables.IsDisposed == false)
                {
                    _detailDisposables.Clear();
                    // Passing true rebuilds even when VideoView is already current, so the new
                    // view model gets its own player subscriptions.
                    ResetToMainPlayer(true);
                }
            }
        }

        public void ResetToMainPlayer(bool force = false)
        {
            // bail out if current player is set to main
            if (force == false && _currentPlayer == VideoView)
            {
                return;
            }

            // stop mailbox playback
            ViewModel?.StopMailboxCommand?.Execute();

            _mainPlayerDisposable.Disposable = null;
            VideoView.IsVisible = true;

            // The main view's player subscriptions take the main player slot, whose old value was
            // already disposed just above.
            this.InitPlayer(ViewModel, VideoView).DependsOn(_mainPlayerDisposable);
            _currentPlayer = VideoView;
        }

        public void UsePlayer(VideoPlayer player)
        {
            // bail out since already using this player
            if (_currentPlayer == player)
            {
                return;
            }

            // stop mailbox playback
            ViewModel?.StopMailboxCommand?.Execute();

            // Old player subscriptions are released before the new player is initialised.
            _mainPlayerDisposable.Disposable = null;

            // The main view is hidden only when playback moves to another player;
            // ResetToMainPlayer or switching back to it here shows it again.
            if (player != VideoView)
            {
                VideoView.IsVisible = false;
            }
            else
            {
                VideoView.IsVisible = true;
            }

            this.InitPlayer(ViewModel, player).DependsOn(_mainPlayerDisposable);
            _currentPlayer = player;
        }

        public bool CanFullscreen
        {
            get => (bool)GetValue(CanFullscreenProperty);
            set => SetValue(CanFullscreenProperty, value);
        }

        public ICommand FullscreenCommand { get; private set; }
    }
}
