/*
 * Shows and edits one deliverer that arrives as a navigation parameter. Prepare copies its name,
 * PIN and transmitted flag into reactive properties, and Initialize wires the commands. Edits are
 * written back onto the same Deliverer object, which is sent to the post box API when the user
 * goes back. The action button deletes the deliverer, or opens a menu in developer mode, and
 * another command asks the server for a new PIN. Prepare must run before Initialize and before any
 * member that reads _deliverer.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Demo;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Postbox;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels
{
    /// <summary>
    /// Implementing IMvxViewModel&lt;Deliverer&gt; makes MvvmCross call Prepare with the navigation
    /// parameter before Initialize.
    /// </summary>
    public class DelivererDetailViewModel : BaseNavigationViewModel, IMvxViewModel<Deliverer>
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Set in Prepare. Property subscriptions, CheckBoxCheckChanged and PIN regeneration all
        /// mutate this single instance, and it is the object passed to UpdateDeliverer and to the
        /// explanation page.
        /// </summary>
        private Deliverer _deliverer;
        private readonly IPostBoxApiService _postBoxApiService;
        private readonly IUserDialogs _userDialogs;
        private readonly IMvxTextProvider _textProvider;
        private readonly IUriService _uriService;
        private readonly IShareService _shareService;
        private readonly IClipboardService _clipboardService;
        private readonly IDeveloperModeService _developerModeService;
        public ReactiveAsyncCommand RegenerateDeliveryPinCommand { get; } = new ReactiveAsyncCommand();

        public ReactiveCommand GoToDelivererPortalCommand { get; } = new ReactiveCommand();

        public ReactiveCommand DelivererPinExplanationCommand { get; } = new ReactiveCommand();

        public DelivererDetailViewModel(
            ILogger logger,
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IPostBoxApiService postBoxApiService,
            IUserDialogs userDialogs,
            IMvxTextProvider textProvider,
            IUriService uriService,
            IShareService shareService,
            IClipboardService clipboardService,
            IDeveloperModeService developerModeService)
            : base(logProvider, navigationService)
        {
            _logger = logger;
            _postBoxApiService = postBoxApiService;
            _userDialogs = userDialogs;
            _textProvider = textProvider;
            _uriService = uriService;
            _shareService = shareService;
            _clipboardService = clipboardService;
            _developerModeService = developerModeService;

            try
            {
                CanGoBack.Value = true;
                HasAction.Value = true;
                // The icon is picked once, from the developer mode state at construction. The
                // ActionCommand handler reads the mode again on every press, so the icon and the
                // behaviour can differ if the mode changes later.
                ActionIcon.Value = _developerModeService.IsDevModeActive.Value ? "ic_packages_active" : "ic_delete.png";

                // The properties are created with empty or true defaults; Prepare fills them from
                // the deliverer.
                Name = new ReactiveProperty<string>(this, nameof(Name), string.Empty);
                DelivererPin = new ReactiveProperty<string>(this, nameof(DelivererPin), string.Empty);
                DelivererPinTransmitted =
                    new ReactiveProperty<bool>(this, nameof(DelivererPinTransmitted), true);
                CheckText = new ReactiveProperty<string>(this, nameof(CheckText), string.Empty);
            }
            catch (Exception e)
            {
                logger.LogException(e, ".ctor", "/Users/runner/work/1/s/meltenex-Client/quadaRa.Core/ViewModels/DelivererDetailViewModel.cs", 68, LogLevel.Error, LogCategory.Other);
            }
        }

        /// <summary>
        /// Assigning Value here happens before Initialize subscribes, so these copies are not
        /// written back to _deliverer.
        /// </summary>
        public void Prepare(Deliverer parameter)
        {
            _deliverer = parameter;
            Name.Value = _deliverer.Name;
            DelivererPin.Value = _deliverer.DelivererPin;
            DelivererPinTransmitted.Value = _deliverer.DelivererPinTransmitted;
        }

        /// <summary>
        /// Like the other expression-bodied members below, this reads _deliverer and only works
        /// after Prepare.
        /// </summary>
        public int Id => _deliverer.Id;

        public string ShippingProvider => _deliverer.ShippingProviderName;

        public ReactiveProperty<string> Name { get; }

        public ReactiveProperty<string> DelivererPin { get; }

        public ReactiveProperty<bool> DelivererPinTransmitted { get; }
        public ReactiveProperty<string> CheckText { get; set; }
        /// <summary>
        /// Compares the provider name, as the portal lookup below does.
        /// </summary>
        public bool IsCustom => _deliverer.ShippingProviderName == "Custom";

        /// <summary>
        /// Is true only for Amazon, DHL, Hermes, DPD, UPS and GLS, and only when their translated
        /// URL parses. For example, "Custom" or "FedEx" yields null, so this is false.
        /// </summary>
        public bool HasUrlToShippingProvider => MapShippingProviderNameToUri(_deliverer.ShippingProviderName) != null;

        /// <summary>
        /// "DHL" with a valid URL shows the portal text, while "Custom" or an unmapped name shows
        /// the share text. These are the same conditions GoToDelivererPortalCommand uses to choose
        /// its branch.
        /// </summary>
        public string GoToDelivererPortalButtonText =>
            (IsCustom || !HasUrlToShippingProvider)
                ? Translate("DelivererDetailSharePin")
                : Translate("DelivererDetailToPortal");

        public override async System.Threading.Tasks.Task Initialize()
        {
            try
            {
                await base.Initialize();

                NavigateToDelivererDetailPinExplanationPageWhenButtonPressed();

                // One-way flow from the bound properties into _deliverer, so the update sent on
                // going back carries the latest edits.
                Name.Subscribe(_ => _deliverer.Name = Name.Value).DependsOn(ViewModelLifeTime);
                DelivererPinTransmitted.Subscribe(_ =>
                {
                    _deliverer.DelivererPinTransmitted = DelivererPinTransmitted.Value;
                }).DependsOn(ViewModelLifeTime);
                // Changes to the name and the transmitted flag are only sent to the server when
                // the user goes back. A failed update is logged and swallowed, so leaving the
                // screen never waits on or fails because of the save. The update runs on after
                // the closed page disposes this view model.
                GoBackCommand.Subscribe(_ => _postBoxApiService.UpdateDeliverer(_deliverer)
                    .LogError(category: LogCategory.Other).IgnoreError().Subscribe())
                    .DependsOn(ViewModelLifeTime);
                // Sets CheckText for the starting flag value; CheckText is only updated by
                // CheckBoxCheckChanged.
                CheckBoxCheckChanged(_deliverer.DelivererPinTransmitted);

                // The mode is read per press. Each inner sequence passes through IgnoreError
                // before SelectMany merges it, so a failed delete or dev action is not forwarded
                // into this subscription.
                ActionCommand.SelectMany(_ => (_developerModeService.IsDevModeActive.Value ? ShowDevMenu() : ConfirmDelete())
                    .IgnoreError())
                    .Subscribe()
                    .DependsOn(ViewModelLifeTime);

                // The confirm task is merged in via SelectMany. On OK, Prepare shows the loading
                // overlay before the request, a failure shows an error toast and is then ignored,
                // and Finally hides the overlay on success, error or completion. On Cancel, an
                // empty sequence means the handler below never runs.
                RegenerateDeliveryPinCommand.SelectMany(_ => _userDialogs.ConfirmAsync(new ConfirmConfig()
                {
                    Title = _textProvider.Translate("DelivererDetailNewPin"),
                    Message = _textProvider.Translate("DelivererDetailNewPinWarning"),
                    OkText = _textProvider.Translate("DelivererDetailNewPin"),
                    CancelText = _textProvider.Translate("Cancel")
                })).SelectMany(sure => sure
                    ? _postBoxApiService
                        .RegenerateDeliveryPin(_deliverer)
                        .Prepare(() => { _userDialogs.ShowLoading(_textProvider.Translate("GeneratingPin"), MaskType.Clear); })
                        .DoError(_ => { _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(_textProvider.Translate("DelivererDetailNewPinError"))); })
                        .LogError(category: LogCategory.Other)
                        .IgnoreError()
                        .Finally(() => _userDialogs.HideLoading())
                    : Observable.Empty<Deliverer>()).Subscribe(updated =>
                {
                    // Setting DelivererPinTransmitted.Value to false also reaches _deliverer
                    // through the subscription above. The flag is therefore false on the server
                    // after the next update on going back.
                    DelivererPin.Value = updated.DelivererPin;
                    // The deliverer handed to the PIN explanation shares its PIN too.
                    _deliverer.DelivererPin = updated.DelivererPin;
                    DelivererPinTransmitted.Value = false;
                }).DependsOn(ViewModelLifeTime);

                // Go To Deliverer Portal Command
                // Either share deliverer pin or visit shipping provider page
                GoToDelivererPortalCommand
                    .OperatorIf(_ => IsCustom || !HasUrlToShippingProvider, Observable.Defer(() => ShareText(Translate("DelivererDetailShareableInstructions", DelivererPin.Value))),
                        OpenShippingProviderPortal(_deliverer))
                    .Subscribe()
                    .DependsOn(ViewModelLifeTime);
            }
            catch (Exception e)
            {
                // Errors thrown while wiring are logged and not rethrown, so the page still opens
                // with whatever subscriptions were made before the failure.
                _logger.LogException(e, "Initialize", "/Users/runner/work/1/s/meltenex-Client/quadaRa.Core/ViewModels/DelivererDetailViewModel.cs", 146, LogLevel.Error, LogCategory.PacketBox);
            }
        }

        /// <summary>
        /// On confirmation, deletes by Id. A failure shows a specific toast when the error message
        /// contains "Open shipments exist", and a generic one otherwise. On success, completion
        /// executes GoBackCommand to leave the page. Errors are not swallowed here; the
        /// ActionCommand pipeline applies IgnoreError.
        /// </summary>
        private IObservable<Unit> ConfirmDelete()
        {
            return _userDialogs.ConfirmAsync(Translate("DelivererDetailDeletePromptText"),
                Translate("DelivererDetailDeleteDeliverer"), Translate("DelivererDetailDeleteDeliverer"), Translate("Cancel")).ToObservable()
                .SelectMany(delete => delete
                            ? _postBoxApiService.DeleteDeliverer(Id)
                                .DoError(err =>
                                {
                                    _userDialogs.Toast(
                                        err.Message.Contains("Open shipments exist")
                                            ? ToastConfigUtils.CreateErrorConfig(
                                                Translate("DeleteDelivererErrorOpenShipments"))
                                            : ToastConfigUtils.CreateErrorConfig(Translate("Error")));
                                })
                                .DoComplete(() => GoBackCommand.Execute())
                            : Observable.Empty<Unit>());
        }

        /// <summary>
        /// The chosen button text is compared with freshly translated strings, so the labels and
        /// comparisons must use the same keys. Cancel or any other result yields an empty sequence.
        /// The test delivery's errors are toasted with the raw message and then ignored.
        /// </summary>
        private IObservable<Unit> ShowDevMenu()
        {
            return _userDialogs.ActionSheetAsync($"Deliverer #{_deliverer.Id}", Translate("Cancel"),
                    Translate("DelivererDetailDeleteDeliverer"), ct: default, Translate("ShipmentDeliver")).ToObservable()
                .SelectMany(selection =>
                    selection == Translate("DelivererDetailDeleteDeliverer")
                        ? ConfirmDelete()
                        : selection == Translate("ShipmentDeliver")
                            ? _postBoxApiService.TestDeliverShipment(_deliverer).AsUnit()
                                .DoError(err => { _userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(err.Message)); })
                                .IgnoreError()
                            : Observable.Empty<Unit>())
                .LogError(category: LogCategory.Other);
        }

        /// <summary>
        /// Defer postpones calling Share until subscription. Each subscriber therefore triggers its
        /// own share sheet instead of one started when the observable is built.
        /// </summary>
        private IObservable<Unit> ShareText(string text)
        {
            return Observable.Defer(() => _shareService.Share(new ShareTextRequest
            {
                Text = text
            }).ToObservable());
        }

        /// <summary>
        /// Called once in Initialize with the deliverer at that moment, but FromAsync shows the
        /// dialog anew on each subscription. Only OK continues. Unmapped providers are dropped by
        /// WhereNotNull, and the PIN is placed on the clipboard before the portal URI is opened.
        /// </summary>
        private IObservable<Unit> OpenShippingProviderPortal(Deliverer deliverer)
        {
            return Observable.FromAsync(() => _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                Title = Translate("DelivererDetailToPortal"),
                Message = Translate("DeliveryDetailsToPortalDialogMessage", deliverer.Name),
                OkText = Translate("OK"),
                CancelText = Translate("Cancel")
            })).WhereIsTrue().Select(_ => MapShippingProviderNameToUri(deliverer.ShippingProviderName))
                .WhereNotNull()
                .Do(_ => _clipboardService.SetText(deliverer.DelivererPin))
                .Do(uri => _uriService.Open(uri)).AsUnit();
        }

        /// <summary>
        /// Portal URLs come from translation resources rather than constants. A resource that is
        /// not a valid absolute URI is logged as a warning and treated like an unknown provider,
        /// which also makes HasUrlToShippingProvider false.
        /// </summary>
        private Uri MapShippingProviderNameToUri(string shippingProviderName)
        {
            try
            {
                var url = shippingProviderName switch
                {
                    "Amazon" => Translate("ShippingProviderPortalAmazon"),
                    "DHL" => Translate("ShippingProviderPortalDhl"),
                    "Hermes" => Translate("ShippingProviderPortalHermes"),
                    "DPD" => Translate("ShippingProviderPortalDpd"),
                    "UPS" => Translate("ShippingProviderPortalUps"),
                    "GLS" => Translate("ShippingProviderPortalGls"),
                    _ => null
                };

                // Unknown names reach the default arm and return null without constructing a Uri.
                return url != null ? new Uri(url) : null;
            }
            catch (UriFormatException e)
            {
                _logger.LogException(e, "MapShippingProviderNameToUri", "/Users/runner/work/1/s/meltenex-Client/quadaRa.Core/ViewModels/DelivererDetailViewModel.cs", 228, LogLevel.Warning, LogCategory.PacketBox);

                return null;
            }
        }

        /// <summary>
        /// Called by the view when the checkbox changes and once from Initialize. It writes the
        /// flag both to the property and directly to _deliverer, and picks the matching explanatory
        /// text.
        /// </summary>
        public void CheckBoxCheckChanged(bool isChecked)
        {
            DelivererPinTransmitted.Value = isChecked;
            _deliverer.DelivererPinTransmitted = isChecked;
            CheckText.Value = isChecked ? Translate("DelivererDetailPinCheckedText") : Translate("DelivererDetailPinUncheckedText");
        }

        /// <summary>
        /// Each press starts one navigation via FromAsync. The shared _deliverer is passed, so the
        /// explanation page sees a PIN regenerated earlier on this screen.
        /// </summary>
        private void NavigateToDelivererDetailPinExplanationPageWhenButtonPressed()
        {
            DelivererPinExplanationCommand
                .SelectMany(x => Observable.FromAsync(() =>
                    Navigate<DelivererDetailPinExplanationViewModel, Deliverer>(_deliverer)))
                .Subscribe().DependsOn(ViewModelLifeTime);
        }
    }
}
