/*
 * Wraps a shipment and its deliverer for a list row and exposes a command that copies the
 * shipment's removal PIN to the clipboard. In developer mode the command first shows an action
 * sheet, and the chosen label decides between copying the PIN, removing the shipment through the
 * postbox API, or doing nothing. Results reach the user as toasts, and the delivery and removal
 * texts are built from translated date and time formats.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using MvvmCross;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Demo;
using quadaRa.Core.Services.Postbox;
using quadaRa.Core.Utils;
using quadaRa.Resources.Localization;
using Acr.UserDialogs;
using quadaRa.Core.Models.Logger;

namespace quadaRa.Core.ViewModels.Items
{
    public class DeliveryItemViewModel : BaseItemViewModel<ShipmentWithDeliverer>
    {
        public DeliveryItemViewModel(ShipmentWithDeliverer item, IClipboardService clipboardService, IUserDialogs userDialogs, IDeveloperModeService developerModeService, IPostBoxApiService postBoxApi) : base(item)
        {
            CopyPinCommand = new ReactiveCommand();
            // SelectMany starts an inner sequence for each execution, so repeated taps run side by
            // side, and the dev-mode flag is read at each tap rather than at construction. The
            // sheet's result is compared with freshly translated labels, so a cancelled sheet or
            // any other text maps to an empty sequence. A failed removal shows its error message
            // as a toast.
            CopyPinCommand
                .SelectMany(_ => developerModeService.IsDevModeActive.Value 
                    ? Observable.FromAsync(ct => userDialogs.ActionSheetAsync($"Shipment #{Item.Shipment.Id}", Translate(LocalizableStrings.Cancel), Translate(LocalizableStrings.ShipmentRemovalPinCopy), ct, Translate(LocalizableStrings.ShipmentRemove))).LogOnNext("selected: {0}")
                                            .SelectMany(selection => 
                        selection == Translate(LocalizableStrings.ShipmentRemovalPinCopy) 
                        ? CopyPin(clipboardService, userDialogs) 
                        : selection == Translate(LocalizableStrings.ShipmentRemove) 
                            ? postBoxApi.TestRemoveShipment(Item.Shipment).AsUnit().DoError(err => userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(err.Message))).IgnoreError()
                            : Observable.Empty<Unit>()) 
                    : CopyPin(clipboardService, userDialogs))
                .LogOnNext("copy removal code", LogLevel.Info, category: LogCategory.PacketBox)
                .Subscribe().DependsOn(this);
        }

        private IObservable<Unit> CopyPin(IClipboardService clipboardService, IUserDialogs userDialogs)
        {
            // The clipboard write is started on the task-pool scheduler resolved from IoC at each
            // call. Completion shows the copied toast, and an error shows the failure toast.
            return Observable.FromAsync(() => clipboardService.SetText(Item.Shipment.RemovalPin), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .DoComplete(() =>
                {
                    userDialogs.Toast(ToastConfigUtils.CreateInfoConfig(Translate(LocalizableStrings.ShipmentRemovalPinCopied)));
                })
                .DoError(_ => { userDialogs.Toast(ToastConfigUtils.CreateErrorConfig(Translate(LocalizableStrings.ShipmentRemovalPinCopyFailed))); })
                .LogError()
                .IgnoreError();
        }

        public ShipmentWithDeliverer ShipmentWithDeliverer => Item;

        public Shipment Shipment => Item.Shipment;

        public Deliverer Deliverer => Item.Deliverer;

        /// <summary>
        /// With no DeliveryTime, both the date and the time arguments are passed to the template as
        /// null.
        /// </summary>
        public string DeliveryTimeString => Translate(LocalizableStrings.CallListDate, Shipment.DeliveryTime?.ToString(Translate(LocalizableStrings.DefaultDateFormat)), Shipment.DeliveryTime?.ToString(Translate(LocalizableStrings.DefaultTimeFormat)));
        
        /// <summary>
        /// Built the same way as DeliveryTimeString from RemovalTime, with the RemovedOn text
        /// placed in front.
        /// </summary>
        public string RemovalTimeString => Translate(LocalizableStrings.RemovedOn) + Translate(LocalizableStrings.CallListDate, Shipment.RemovalTime?.ToString(Translate(LocalizableStrings.DefaultDateFormat)), Shipment.RemovalTime?.ToString(Translate(LocalizableStrings.DefaultTimeFormat)));

        public ReactiveCommand CopyPinCommand { get; }
    }
}
