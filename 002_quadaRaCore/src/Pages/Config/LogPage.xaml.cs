/*
 * Page that shows the log view model and forces the scrolling log area to lay out again once the
 * view model first reports a change to LogMessages.
 */
using System;
using System.Reactive.Linq;
using MvvmCross.Forms.Core;
using quadaRa.Core.ViewModels.Config;
using quadaRa.Core.Utils;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Pages.Config
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogPage : BaseContentPage<LogPage, LogViewModel>
    {
        public LogPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // The handler add and remove lambdas act on ViewModel, so nothing is subscribed when
            // no view model has been set.
            if (ViewModel != null)
            {
                // FirstAsync passes only the first change notification named LogMessages and then
                // completes, so ForceLayout runs once; later LogMessages changes and other
                // property names do not trigger it.
                Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                        h => ViewModel.PropertyChanged += h, h => ViewModel.PropertyChanged -= h)
                    .FirstAsync(a => a.EventArgs?.PropertyName == nameof(ViewModel.LogMessages))
                    .Subscribe(_ => { ScrollLog.ForceLayout(); })
                    .DependsOn(ViewModel)
                    .DependsOn(this);
            }
        }

    }
}
