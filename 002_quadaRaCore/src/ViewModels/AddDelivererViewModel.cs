/*
 * Builds the list of shipping providers a user can add as deliverers, and handles adding one. Each
 * time the application becomes active, it fetches the providers and the existing deliverers,
 * merges them into ShippingProviderWithStatus items and publishes them through ListItems, while
 * IsRefreshing tracks the request. Tapping a flagged item sends AddDeliverer, navigates to the new
 * deliverer's detail page and then shows a success toast. Both pipelines are started in Initialize
 * and live until ViewModelLifeTime is disposed.
 */
namespace quadaRa.Core.ViewModels
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;
    using Common;
    using Models.Logger;
    using Models.Postbox;
    using Pages;
    using Services;
    using Services.Logger;
    using Services.Postbox;
    using Utils;

    #endregion

    public class AddDelivererViewModel : BaseNavigationViewModel
    {
        private readonly ILogger _logger;
        private readonly IApplicationStateService _applicationStateService;
        private readonly IPostBoxApiService _postBoxApiService;
        private readonly IUserDialogs _userDialogs;
        /// <summary>
        /// Each fetch assigns a whole new list rather than changing the current one in place.
        /// </summary>
        public ReactiveProperty<List<ShippingProviderWithStatus>> ListItems { get; private set; }
        /// <summary>
        /// True while either a fetch or an add request is running, because both pipelines write to
        /// it.
        /// </summary>
        public ReactiveProperty<bool> IsRefreshing { get; private set; }

        public ReactiveCommand<ShippingProviderWithStatus> AddDelivererCommand { get; } = new ReactiveCommand<ShippingProviderWithStatus>();

        public AddDelivererViewModel(
            ILogger logger,
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IApplicationStateService applicationStateService,
            IPostBoxApiService postBoxApiService,
            IUserDialogs userDialogs)
            : base(logProvider, navigationService)
        {
            _logger = logger;
            _applicationStateService = applicationStateService;
            _postBoxApiService = postBoxApiService;
            _userDialogs = userDialogs;

            try
            {
                // Starts with an empty list, so the page binds to a non-null value before the
                // first fetch completes.
                ListItems = new ReactiveProperty<List<ShippingProviderWithStatus>>(this, nameof(ListItems), new List<ShippingProviderWithStatus>());
                IsRefreshing = new ReactiveProperty<bool>(this, nameof(IsRefreshing));

                // CanGoBack comes from BaseNavigationViewModel, and setting it enables
                // GoBackCommand for this page.
                CanGoBack.Value = true;
            }
            catch (Exception e)
            {
                _logger.LogException(e, LogLevel.Error, LogCategory.Other);
            }
        }

        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();
                // Both pipelines attach to ViewModelLifeTime, so a second call to Initialize adds
                // a second set of subscriptions.
                FetchShippingProvidersWhenPageComesToForeground();
                AddDelivererOnItemTap();
            }
            catch (Exception e)
            {
                _logger.LogException(e, LogLevel.Error, LogCategory.Other);
            }
        }

        private void FetchShippingProvidersWhenPageComesToForeground()
        {
            // DistinctUntilChanged together with the Active filter fetches once per transition
            // into Active, not for repeated Active notifications. Zip pairs the first provider
            // list with the first deliverer list. A provider is flagged true when no deliverer has
            // its name, or when it is named "Custom". Example: providers A, B and Custom with
            // deliverers [A] give A false, B true and Custom true. A failed request is logged
            // inside SelectMany, so the outer subscription keeps waiting for the next activation.
            _applicationStateService.OnApplicationStateChanged
                            .DistinctUntilChanged()
                            .Where(state => state == ApplicationState.Active)
                            .SelectMany(_ =>
                                _postBoxApiService.GetShippingProviders()
                                .Zip(_postBoxApiService.GetDeliverers(),
                                    (shippingProviders, deliverers) => shippingProviders
                                            .Select(shippingProvider => new ShippingProviderWithStatus(shippingProvider, deliverers.All(d => shippingProvider.Name != d.Name) || shippingProvider.Name == "Custom"))
                                            .ToList())
                                .Prepare(() => IsRefreshing.Value = true)
                                 .Finally(() => IsRefreshing.Value = false)
                                 .DoError(err => _logger.LogException(err, LogLevel.Error, LogCategory.Other))
                                 .IgnoreError())
                            .Subscribe(providersWithStatus => ListItems.Value = providersWithStatus, err => _logger.LogException(err, LogLevel.Error, LogCategory.Other))
                            .DependsOn(ViewModelLifeTime);
        }


        private void AddDelivererOnItemTap()
        {
            // Taps on items whose IsSelected is not true are dropped. After a successful add, the
            // new deliverer is passed to DelivererDetailViewModel with a "ReplacePage" bundle, and
            // the success toast appears only after that navigation completes. A failed add shows
            // an error toast and is logged instead.
            this.AddDelivererCommand
                            .Where(s => s.IsSelected == true)
                            .SelectMany(s => _postBoxApiService.AddDeliverer(s.ShippingProvider)
                                .Prepare(() => IsRefreshing.Value = true)
                                .Finally(() => IsRefreshing.Value = false)
                                .DoError(exception => { _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate("AddDeliveryServiceFailed"))); _logger.LogException(exception, LogLevel.Error, LogCategory.Other); })
                                .IgnoreError())
                            .SelectMany(newDeliverer => NavigationService.Navigate<DelivererDetailViewModel, Deliverer>(newDeliverer, PresenterExtensions.CreateBundle("ReplacePage")))
                            .Subscribe(_ => _userDialogs.Toast(ToastConfigUtils.CreateInfoConfig(Translate("AddDeliveryServiceSuccess"))))
                            .DependsOn(ViewModelLifeTime);
        }
    }
}
