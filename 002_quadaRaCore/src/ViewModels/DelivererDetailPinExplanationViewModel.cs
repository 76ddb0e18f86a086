/*
 * Backs a screen that explains a deliverer's PIN. Its one command either shares instruction text
 * containing the PIN, or asks for confirmation, copies the PIN to the clipboard and opens the
 * shipping provider's portal. MvvmCross calls Prepare with the Deliverer before Initialize.
 * Initialize builds the command's pipeline from that deliverer, so Prepare must have supplied a
 * non-null Deliverer before Initialize runs or any property is read. The command's branch and the
 * button text use the same condition, so the label matches the action.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels
{
    public class DelivererDetailPinExplanationViewModel : BaseNavigationViewModel, IMvxViewModel<Deliverer>
    {
        private readonly ILogger _logger;
        private Deliverer _deliverer;
        private readonly IUserDialogs _userDialogs;
        private readonly IUriService _uriService;
        private readonly IShareService _shareService;
        private readonly IClipboardService _clipboardService;

        public ReactiveCommand GoToDelivererPortalCommand { get; } = new ReactiveCommand();

        public DelivererDetailPinExplanationViewModel(ILogger logger, IMvxLogProvider logProvider, IMvxNavigationService navigationService, IUserDialogs userDialogs, IUriService uriService, IShareService shareService, IClipboardService clipboardService) : base(logProvider, navigationService)
        {
            _logger = logger;
            _userDialogs = userDialogs;
            _uriService = uriService;
            _shareService = shareService;
            _clipboardService = clipboardService;
            // Any failure setting CanGoBack is logged instead of escaping the constructor.
            try
            {
                CanGoBack.Value = true;
            }
            catch (Exception e)
            {
                logger.LogException(e);
            }
        }

        public void Prepare(Deliverer parameter)
        {
            _deliverer = parameter;
        }

        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();
                // Both branch arguments are built here, once, so the share text captures the PIN
                // as it was at Initialize time. FromAsync defers the share call or the dialog
                // until subscription. DependsOn ties the subscription to ViewModelLifeTime.
                GoToDelivererPortalCommand
                    .OperatorIf(_ => IsCustom || !HasUrlToShippingProvider,ShareText(Translate("DelivererDetailShareableInstructions", _deliverer.DelivererPin)),OpenShippingProviderPortal(_deliverer))
                    .Subscribe()
                    .DependsOn(ViewModelLifeTime);
            }
            catch (Exception e)
            {
                _logger.LogException(e, category: LogCategory.PacketBox);
            }
        }

        private IObservable<Unit> ShareText(string text)
        {
            // Share is not called when this observable is built, only when it is subscribed.
            return Observable.FromAsync(() => _shareService.Share(new ShareTextRequest{Text = text}));
        }
        private IObservable<Unit> OpenShippingProviderPortal(Deliverer deliverer)
        {
            // A cancelled dialog is dropped by WhereIsTrue, and an unknown provider is dropped by
            // WhereNotNull; in either case nothing is copied or opened. The clipboard is set
            // before the URI opens, so the PIN can be pasted into the portal.
            return Observable
                .FromAsync(async () => await _userDialogs.ConfirmAsync(new ConfirmConfig { Title = Translate("DelivererDetailToPortal"), Message = Translate("DeliveryDetailsToPortalDialogMessage", deliverer.Name), OkText = Translate("OK"), CancelText = Translate("Cancel") }, CancellationToken.None))
                .WhereIsTrue()
                .Select(_ => MapShippingProviderNameToUri(deliverer.ShippingProviderName))
                .WhereNotNull()
                .Do(_ => _clipboardService.SetText(deliverer.DelivererPin))
                .Do(uri => _uriService.Open(uri))
                .AsUnit();
        }

        private Uri MapShippingProviderNameToUri(string shippingProviderName)
        {
            try
            {
                // Matching is exact and case-sensitive, so "DHL" resolves through the
                // ShippingProviderPortalDhl resource while "dhl" or "Custom" yields null. The URL
                // text comes from translation resources rather than code.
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
                // A translated value that is not an absolute URI makes the Uri constructor throw.
                return url != null
                    ? new Uri(url)
                    : null;
            }
            catch (UriFormatException e)
            {
                // A malformed resource is only a warning; returning null makes the provider behave
                // as one with no portal, so the command shares instead.
                _logger.LogException(e, category: LogCategory.PacketBox, logLevel: LogLevel.Warning);
                return null;
            }
        }

        /// <summary>
        /// IsCustom and the portal lookup both read ShippingProviderName, so a custom deliverer
        /// shares instead of opening a portal whatever its Name.
        /// </summary>
        public bool IsCustom => _deliverer.ShippingProviderName == "Custom";

        /// <summary>
        /// Recomputes the mapping on every read, so a malformed resource logs a warning each time.
        /// </summary>
        public bool HasUrlToShippingProvider => MapShippingProviderNameToUri(_deliverer.ShippingProviderName) != null;

        /// <summary>
        /// Logically the negation of the command's share condition, so the label names the action
        /// that will actually happen.
        /// </summary>
        public string GoToDelivererPortalButtonText => (!IsCustom && HasUrlToShippingProvider)
            ? Translate("DelivererDetailToPortal")
            : Translate("DelivererDetailSharePin");
    }
}
