/*
 * Presents one escaped door call for a list: camera, date, state, info and a lazily loaded preview
 * image. LoadImage fetches the preview bytes once through the door call API service, and
 * SetPreview turns them into an image source. FailedToLoadPreview records the outcome, so later
 * calls answer from the stored result. Bindings learn of changes through property-change events,
 * and two items are equal when their IDs match.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MvvmCross;
using quadaRa.Core.Services.DoorCall;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using IPClient.Interfaces;
using quadaRa.Core.Models.Logger;
using Xamarin.Forms;
using Unit = System.Reactive.Unit;

namespace quadaRa.Core.ViewModels.Items
{
    public class EscapedCallItem : BaseItemViewModel<IEscapedCall>, IEvent
    {
        public EscapedCallItem(IEscapedCall escapedCall) : base(escapedCall)
        {

        }

        public int ID => Item.ID;
        public string Camera => Item.Camera;
        public DateTime Date => Item.Date;
        /// <summary>
        /// A call with no camera counts as a doorbell call, which never loads a preview.
        /// </summary>
        public bool IsDoorbell => string.IsNullOrEmpty(Item.Camera);
        public bool HasMedia => Item.HasMedia;
        public string Info => string.IsNullOrWhiteSpace(Item.Info) ? string.Empty : Item.Info;
        public string CameraName => Item.CameraName;

        public EscapedCallState State
        {
            get { return Item.State; }
            set { Item.State = value; RaisePropertyChanged(() => State); }
        }

        public bool IsUnseen => State == EscapedCallState.Unseen;

        public bool IsPlaying { get; private set; }

        public ImageSource Preview { get; private set; }

        /// <summary>
        /// Null means no load has finished yet, true means the last attempt failed, and false means
        /// PreviewData holds a loaded image.
        /// </summary>
        public bool? FailedToLoadPreview { get; private set; }

        public bool IsLoadingImage { get; private set; }

        public byte[] PreviewData { get; private set; }

        public string AcceptedBy => string.IsNullOrWhiteSpace(Item.AcceptedBy) ? string.Empty : Item.AcceptedBy;

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public string DateString =>
            Translate(LocalizableStrings.CallListDate, Date.ToString(Translate(LocalizableStrings.DefaultDateFormat)),
                Date.ToString(Translate(LocalizableStrings.DefaultTimeFormat)));

        public string OnlyDateString =>
            Date.ToString(Translate(LocalizableStrings.DefaultDateFormat));

        public string OnlyTimeString =>
            Date.ToString(Translate(LocalizableStrings.DefaultTimeFormat));

        public bool DeletableByUser => true;

        public IObservable<byte[]> LoadImage()
        {
            // A doorbell call, or a load already in flight, yields a single null value and sends
            // no request.
            if (IsDoorbell || IsLoadingImage)
            {
                return Observable.Return(default(byte[]));
            }

            // After one attempt the stored result is reused. True returns null and false returns
            // the cached PreviewData, so a second call after a good load emits the same bytes with
            // no request.
            if (FailedToLoadPreview is { } x)
            {
                RaisePropertyChanged(() => Preview);
                return Observable.Return(x ? default : PreviewData);
            }

            try
            {
                if (!string.IsNullOrEmpty(Item.PreviewImagePath))
                {
                    // This is set before the sequence is returned, so a call made before the
                    // returned sequence finishes takes the early exit above.
                    IsLoadingImage = true;
                    if (Mvx.IoCProvider.TryResolve<IDoorCallApiService>(out var doorCallApiService) &&
                        Mvx.IoCProvider.TryResolve<Services.Api.IGalreRo>(out _))
                    {
                        // The request runs only when the caller subscribes. An error sets
                        // FailedToLoadPreview, and each non-null payload goes to SetPreview.
                        return doorCallApiService
                            .GetBinaryFromHttp(Item.PreviewImagePath)
                            .Prepare(() => IsLoadingImage = true)
                            .Finally(() => IsLoadingImage = false)
                            .DoError(_ => FailedToLoadPreview = true)
                            .Finally(RaiseAllPropertiesChanged)
                            .LogError(category: LogCategory.Network)
                            .Do(preview =>
                            {
                                if (preview != null)
                                {
                                    SetPreview(preview);
                                }
                            });
                    }

                    if (Mvx.IoCProvider.TryResolve<ILogger>(out var logger))
                    {
                        logger.Log("could not resolve IDoorCallApiService (this should only happen during the runtime of unit-tests)", LogLevel.Info);
                    }

                    // If the service or the second registration cannot be resolved, the item is
                    // marked failed and emits an empty array.
                    FailedToLoadPreview = true;
                    IsLoadingImage = false;
                    return Observable.Return(Array.Empty<byte>());
                }
            }
            catch (Exception ex)
            {
                if (Mvx.IoCProvider.TryResolve<ILogger>(out var logger))
                {
                    logger.LogException(ex, category: LogCategory.Network);
                }
            }

            // Reached with an empty PreviewImagePath or after a caught exception; both count as a
            // failed load and emit null.
            IsLoadingImage = false;
            FailedToLoadPreview = true;
            return Observable.Return<byte[]>(null);
        }

        private void SetPreview(byte[] data)
        {
            try
            {
                if (data != null && data.Length != 0 && !IsDoorbell)
                {
                    // The fourth byte is forced to 0xE0 in the received array itself before the
                    // array is kept. A payload shorter than four bytes throws here and ends in the
                    // catch as a failed load.
                    if (data[3] != 0xE0)
                    {
                        data[3] = 0xE0;
                    }

                    PreviewData = data;
                    Preview = ImageSource.FromStream(() => new MemoryStream(data));
                    FailedToLoadPreview = false;
                }
            }
            catch (Exception ex)
            {
                Mvx.IoCProvider.Resolve<ILogger>().Log("EscapedCall: " + ex.Message, LogLevel.Warning);
                FailedToLoadPreview = true;
            }
            finally 
            {
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Identity is the call ID alone, matching GetHashCode, so collections treat two wrappers
        /// of the same call as one item.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is EscapedCallItem item)
            {
                return item.ID == ID;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return ID;
        }
    }
}
