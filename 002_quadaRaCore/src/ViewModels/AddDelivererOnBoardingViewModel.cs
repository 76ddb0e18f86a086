/*
 * Lets the user pick shipping providers from the postbox service and add them all in one action.
 * Initialize loads providers into ShippingProviders and ListItems, two collections kept at
 * matching indices, then wires AddDeliverersCommand. The view reports each selection change
 * through ToggleSelectedShippingProviderOnTap, which rebuilds SelectedItems, refreshes the changed
 * list entries and sets IsEnabled. Running the command sends one AddDeliverer request per selected
 * provider, waits for all of them, and shows an error toast for each failure. If at least one
 * succeeded, it shows a success toast and goes back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using quadaRa.Core.Common;
using quadaRa.Core.Services.Postbox;
using quadaRa.Core.Utils;
using quadaRa.Core.Utils.Extensions;
using Acr.UserDialogs;
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Services.Logger;

namespace quadaRa.Core.ViewModels
{
    public class AddDelivererOnBoardingViewModel : BaseNavigationViewModel
    {
        
        private readonly IPostBoxApiService _postBoxService;
        private readonly ILogger _logger;
        private readonly IUserDialogs _userDialogs;
        /// <summary>
        /// Replaced by the constructor's own empty collection before any use.
        /// </summary>
        private ObservableCollection<ShippingProvider> _selectedItems = new ObservableCollection<ShippingProvider>(new List<ShippingProvider>());
        
        public ReactiveCommand AddDeliverersCommand { get; } = new ReactiveCommand();

        public AddDelivererOnBoardingViewModel(
            ILogger logger,
            IMvxLogProvider logProvider, 
            IMvxNavigationService navigationService,
            IPostBoxApiService postBoxService,
            IUserDialogs userDialogs) : base(logProvider, navigationService)
        {
            _logger = logger;
            _postBoxService = postBoxService;
            _userDialogs = userDialogs;
            CanGoBack.Value = true;
            // An exception here is only logged, so properties assigned after the failing step can
            // stay null.
            try
            {
                ShippingProviders = new ObservableCollection<ShippingProvider>();
                ListItems = new ObservableCollection<ShippingProviderWithStatus>();
                SelectedItems = new ObservableCollection<ShippingProvider>();
                IsEnabled = new ReactiveProperty<bool>(this, nameof(IsEnabled));

            } catch(Exception e)
            {
                logger.LogException(e,".ctor");
            };

        }

        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();
                // Starts an asynchronous load; Initialize does not wait for the list to fill.
                FetchShippingProviders();

                //setup command after call inits
                ContinueAndAddDeliverers();
                
            }catch(Exception e)
            {
                _logger.LogException(e,"Initialize");
            };
        }

        private void FetchShippingProviders()
        {
            _postBoxService
                .GetShippingProviders()
                .Subscribe(providers =>
                        {
                             foreach (ShippingProvider provider in providers)
                             {
                                // Skips only a provider whose name is exactly "Custom", using a
                                // case-sensitive match.
                                if(provider.Name != "Custom")
                                {
                                    // Both adds happen together, so index i names the same
                                    // provider in both collections;
                                    // ToggleSelectedShippingProviderOnTap depends on this.
                                    ShippingProviders.Add(provider);
                                    ListItems.Add(new ShippingProviderWithStatus(provider, false));
                                }
                             }
                        },
                        err => { _logger.LogException(err,"FetchShippingProviders"); })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// currentSelected is the whole current selection from the view, not a single tap, so
        /// SelectedItems is rebuilt from scratch. A provider listed twice is added and then
        /// removed, so it ends up unselected.
        /// </summary>
        public void ToggleSelectedShippingProviderOnTap(List<ShippingProviderWithStatus> currentSelected)
        {
            SelectedItems.Clear(); 
            foreach(ShippingProviderWithStatus provider in currentSelected) {
                if(SelectedItems.Contains(provider.ShippingProvider)) 
                {
                    SelectedItems.Remove(provider.ShippingProvider);
                }else{
                    SelectedItems.Add(provider.ShippingProvider);
                }
            }

            // Example: providers [A, B, C] with flags [false, false, false] and a selection of
            // [B]. Only index 1 differs, so only that entry is replaced, now with true, and
            // IsEnabled becomes true.
            foreach(ShippingProvider provider in ShippingProviders)
            {
                //toggle selected value of items in list items
                int i = ShippingProviders.IndexOf(provider);
                if(((bool)ListItems[i].IsSelected) != SelectedItems.Contains(provider))
                {
                    // Replaces the entry instead of editing it, so the collection raises remove
                    // and insert notifications at that index and the view redraws that row.
                    ListItems.RemoveAt(i);
                    ListItems.Insert(i, new ShippingProviderWithStatus(provider, SelectedItems.Contains(provider)));
                }
            }
            IsEnabled.Value = SelectedItems.Count > 0;
        }

        private void ContinueAndAddDeliverers() {
            // On each execution, every selected provider's request is mapped to (provider, true),
            // or to (provider, false) when it throws. One failure therefore does not end the
            // batch. Zip then emits a single list once every request has answered. The step passed
            // to Prepare turns IsEnabled off, which disables the button while requests are
            // pending.
            AddDeliverersCommand
                .SelectMany(a => 
                        {
                            return SelectedItems
                                .Select(provider => _postBoxService
                                        .AddDeliverer(provider)
                                        .Select(_ => (provider, true))
                                        .Catch<(ShippingProvider, bool), Exception>(_ => Observable.Return((provider, false))))
                                .Zip()
                                .Prepare(() => IsEnabled.Value = false );
                        })
                .IgnoreError().Subscribe(
                        providerSuccess =>
                        {
                            // Example: if A succeeds and B fails, there is one error toast for B,
                            // then a success toast and back navigation. If both fail, there are
                            // two error toasts and the page stays open.
                            bool successExists = false;
                            foreach ((ShippingProvider _, bool success) element in providerSuccess)
                            {
                                if(element.success)
                                {
                                    successExists = true;
                                }else {
                                    _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate("AddDeliveryServiceFailedPlural")));
                                    _logger.LogException(new Exception("Failed to add Deliverer"),"ContinueAndAddDeliverers");
                                }
                                
                            }
                            //Reactivate AddDeliverers Action Button
                            IsEnabled.Value = SelectedItems.Count > 0;
                            // When every request failed, the page stays open with the selection
                            // unchanged, so the user can retry.
                            if(!successExists){
                                return;
                            }
                            _userDialogs.Toast(ToastConfigUtils.CreateInfoConfig(Translate("AddDeliveryServiceSuccessPlural"))); 
                            GoBackCommand.Execute();                    
                        }
                ).DependsOn(ViewModelLifeTime);
        }


        public ObservableCollection<ShippingProvider> ShippingProviders { get; }

        public ObservableCollection<ShippingProviderWithStatus> ListItems { get; }

        /// <summary>
        /// The setter replaces the collection only when the current one is not null and the new one
        /// is a different instance. It raises no change notification. Assigning null sticks, and
        /// every later assignment is ignored.
        /// </summary>
        public ObservableCollection<ShippingProvider> SelectedItems { 
            get {
                return _selectedItems;
            }
            set{
                if (_selectedItems != null) {
                    if (_selectedItems != value)
                    {
                        _selectedItems = value;
                    }
                }
            }
        }

        /// <summary>
        /// Created in the constructor and written only from SelectedItems.Count or while requests
        /// are pending.
        /// </summary>
        public ReactiveProperty<bool> IsEnabled {get; set;}
    }
}
