/*
 * Decodes an H.264 stream from IVideoDecodeService with Android MediaCodec and draws the frames
 * into a TextureView that stands in for MediaView. When the texture surface becomes available, a
 * Surface, a MediaFormat and a codec are built. A reactive pipeline waits for the first SPS and
 * PPS pair, configures and starts the codec with them as csd-0, and then sends every sample to
 * Render on a background thread. Disposing _sampleDisposable, on surface destruction or before a
 * rebuild, ends that pipeline. The renderer's own disposal and IsDisposed, checked before codec
 * calls, come from the CompositeDisposable behind the IDisposer members.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Java.Nio;
using MvvmCross;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.Video;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using quadaRa.Core.Views;
using Xamarin.Forms.Platform.Android;
using MediaCodecList = Android.Media.MediaCodecList;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MediaView), typeof(quadaRa.Droid.MediaViewRenderer))]

namespace quadaRa.Droid
{
    public class MediaViewRenderer : ViewRenderer<MediaView, View>, TextureView.ISurfaceTextureListener, IDisposer
    {
        private const string VideoFormat = "video/avc";
        private const string GoogleCodecName = "OMX.google.h264.decoder";
        /// <summary>
        /// This is the output dequeue timeout. MediaCodec reads it as microseconds, so it is one
        /// millisecond per wait.
        /// </summary>
        private const int CodecTimeout = 1000;

        /// <summary>
        /// Backs IDisposer: Render stops touching the codec once this is disposed.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly IVideoDecodeService _videoDecodeService;
        private readonly ISettingsService _settingsService;
        private readonly ILogger _logger;
        private IDisposable _sampleDisposable;
        private BaseViewModel _viewModel;

        public MediaViewRenderer(Context context) : base(context)
        {
            _videoDecodeService = Mvx.IoCProvider.Resolve<IVideoDecodeService>();
            _settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            _logger = Mvx.IoCProvider.Resolve<ILogger>();
        }

        ~MediaViewRenderer()
        {
            _logger.Log("MediaViewRenderer Destructor called");
            Dispose();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<MediaView> e)
        {
            base.OnElementChanged(e);

            // Returning here means a second element change reuses the existing TextureView and
            // keeps the earlier _viewModel.
            if (Control != null) // only in case the control is new
            {
                return;
            }

            _viewModel = e.NewElement?.BindingContext as BaseViewModel;

            var surfaceView = new TextureView(Context)
            {
                SurfaceTextureListener = this
            };
            // A hardware layer is set because TextureView only draws when hardware acceleration is
            // on.
            surfaceView.SetLayerType(Android.Views.LayerType.Hardware, new Android.Graphics.Paint());

            SetNativeControl(surfaceView);
        }

        public void OnSurfaceTextureAvailable(SurfaceTexture surfaceTexture, int width, int height)
        {
            // Tears down any pipeline from an earlier surface before a new codec is created for
            // this one.
            _sampleDisposable?.Dispose();

            try
            {
                if (surfaceTexture == null)
                {
                    return;
                }
                var surface = new Surface(surfaceTexture);
                var format = CreateMediaFormat();
                var codec = CreateCodec(format);

                // These start empty, so a non-empty first SPS or PPS always differs and triggers
                // InitCodec.
                var lastPPS = new byte[0];
                var lastSPS = new byte[0];

                // CombineLatest fires once both SPS and PPS have a value. Take(1) with
                // IgnoreElements keeps only that first configuration step, and Concat then
                // switches to the sample stream. Samples are rendered in arrival order on the
                // background scheduler. Combine attaches a codec stop action, the codec and the
                // surface to the same handle.
                _sampleDisposable = _videoDecodeService.PPS
                    .Schedule(NextOn.CurrentThread)
                    .CombineLatest(_videoDecodeService.SPS,
                        (pps, sps) =>
                        {
                            if (!RawEquals(lastSPS, sps) || !RawEquals(lastPPS, pps))
                            {
                                InitCodec(codec, format, surface, sps, pps);
                                lastSPS = sps;
                                lastPPS = pps;
                            }

                            return new byte[0];
                        }).Take(1)
                    .IgnoreElements()
                    .Concat(_videoDecodeService.OnNewSample()).LogError()
                    .Schedule(NextOn.BackgroundThread)
                    .Subscribe(sample => Render(codec, sample))
                    .Combine(Disposable.Create(() => StopCodec(codec)))
                    .Combine(codec)
                    .Combine(surface)
                    .DependsOn(this);
            }
            catch (Exception e)
            {
                _logger.Log($"Initialize SurfaceTexture failed: {e}");
            }
        }

        private void StopCodec(MediaCodec codec)
        {
            try
            {
                // Stop comes before Release. An exception, for example from a codec that was never
                // started, is logged rather than thrown out of disposal.
                codec.Stop();
                codec.Release();
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        private MediaFormat CreateMediaFormat()
        {
            _logger.Log("Initialize MediaFormat");
            var videoSettings = _settingsService.CurrentSettings.CurrentVideoSettings;
            // Width and height come from the current video settings, not from the TextureView's
            // size.
            var format =
                MediaFormat.CreateVideoFormat(VideoFormat, videoSettings.RenderWidth, videoSettings.RenderHeight);

            format.SetString(MediaFormat.KeyMime, VideoFormat);
            format.SetInteger(MediaFormat.KeyMaxInputSize, 0);

            return format;
        }

        private MediaCodec CreateCodec(MediaFormat format)
        {
            _logger.Log("Initialize MediaCodec");
            MediaCodec codec;

            // Before API 21, the decoder is picked by MIME type, with the Google software decoder
            // as the fallback. From API 21, MediaCodecList picks a decoder matching the whole
            // format, and the same fallback is used when it finds none. Each failure is logged and
            // rethrown; on API 21 and later the outer catch logs it a second time.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                try
                {
                    codec = MediaCodec.CreateDecoderByType(VideoFormat);
                    _logger.Log("Initialized MediaCodec with codec: " + codec.CodecInfo.Name);
                }
                catch (Exception e)
                {
                    _logger.Log($"Failed to {nameof(MediaCodec.CreateDecoderByType)} for VideoFormat: {VideoFormat} because: {e}");
                    try
                    {
                        codec = MediaCodec.CreateByCodecName(GoogleCodecName);
                        _logger.Log("Initialized MediaCodec with codec: OMX.google.h264.decoder");
                    }
                    catch (Exception exception)
                    {
                        _logger.Log($"Failed to {nameof(MediaCodec.CreateByCodecName)} for Name: {GoogleCodecName} because: {exception}");
                        throw;
                    }
                }
            }
            else
            {
                var codecList = new MediaCodecList(MediaCodecListKind.RegularCodecs);

                try
                {
                    string codecName = codecList.FindDecoderForFormat(format);
                    if (codecName != null)
                    {
                        try
                        {
                            codec = MediaCodec.CreateByCodecName(codecName);
                            _logger.Log("Initialized MediaCodec with codec: " + codecName);
                        }
                        catch (Exception e)
                        {
                            _logger.Log($"Failed to {nameof(MediaCodec.CreateByCodecName)} for Name: {codecName} because: {e}");
                            throw;
                        }
                    }
                    else
                    {
                        try
                        {
                            codec = MediaCodec.CreateByCodecName(GoogleCodecName);
                            _logger.Log("Initialized MediaCodec with codec: OMX.google.h264.decoder");
                        }
                        catch (Exception e)
                        {
                            _logger.Log($"Failed to {nameof(MediaCodec.CreateByCodecName)} for Name: {GoogleCodecName} because: {e}");
                            throw;
                        }
                    }
                }
                catch (Exception exception)
                {
                    _logger.Log($"Failed to MediaCodec because: {exception}");
                    throw;
                }
            }

            return codec;
        }

        private void CreateDecoderByTypeList()
        {
            var codecList = new MediaCodecList(MediaCodecListKind.RegularCodecs);
            var format = new MediaFormat();
        }

        private void InitCodec(MediaCodec codec, MediaFormat format, Surface surface, byte[] sps, byte[] pps)
        {
            try
            {
                // A four-byte start code is prepended unless the array is longer than four bytes
                // and already begins with it. A 10-byte SPS without one becomes 14 bytes.
                if (sps.Length <= 4 || (sps[0] != 0 || sps[1] != 0 || sps[2] != 0 || sps[3] != 1))
                {
                    //Compatible with SPS packets without added start code 
                    sps = sps.ExtendStart(0x00, 0x00, 0x00, 0x01);
                }

                if (pps.Length <= 4 || (pps[0] != 0 || pps[1] != 0 || pps[2] != 0 || pps[3] != 1))
                {
                    //Compatible with PPS packets without added start code 
                    pps = pps.ExtendStart(0x00, 0x00, 0x00, 0x01);
                }

                // SPS followed by PPS forms the single codec-specific data buffer csd-0 that
                // Configure reads.
                var csd00 = sps.Concat(pps).ToArray();
                var bb = ByteBuffer.Wrap(csd00);

                format.SetByteBuffer("csd-0", bb);
                // Passing the surface makes the decoder render output buffers straight to the
                // TextureView. A failure here is logged as a warning and leaves the codec
                // unconfigured, so later Render calls fail into its catch blocks.
                codec.Configure(format, surface, null, MediaCodecConfigFlags.None);
                codec.Start();
            }
            catch (Exception e)
            {
                _logger.LogException(e, logLevel: LogLevel.Warning);
            }
        }

        private void Render(MediaCodec codec, byte[] sample)
        {
            try
            {
                if (_disposables.IsDisposed) return;
                
                if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
                {
                    var inBuffers = codec.GetInputBuffers();
                    // A timeout of -1 blocks this background thread until the codec frees an input
                    // buffer.
                    var inIndex = codec.DequeueInputBuffer(-1);

                    if (inIndex >= 0)
                    {
                        var bb = inBuffers[inIndex];

                        bb.Clear();

                        // Samples that lack a three-byte start code get one. After the Put calls,
                        // Position is the byte count queued, so a 100-byte sample without a prefix
                        // queues 103 bytes. The timestamp and flags are both zero.
                        if (sample.Length < 3 || sample[0] != 0 || sample[1] != 0 || sample[2] != 1)
                        {
                            bb.Put(new byte[] {0, 0, 1});
                        }

                        bb.Put(sample);
                        if (!_disposables.IsDisposed) 
                            codec.QueueInputBuffer(inIndex, 0, bb.Position(), 0, 0);
                    }
                }
                else
                {
                    var inIndex = codec.DequeueInputBuffer(-1);
                    if (inIndex >= 0)
                    {
                        var bb = codec.GetInputBuffer(inIndex);
                        bb.Clear();

                        if (sample.Length < 3 || sample[0] != 0 || sample[1] != 0 || sample[2] != 1)
                        {
                            bb.Put(new byte[] {0, 0, 1});
                        }

                        bb.Put(sample);
                        if (!_disposables.IsDisposed)
                            codec.QueueInputBuffer(inIndex, 0, bb.Position(), 0, 0);
                    }
                }

                var bufferInfo = new MediaCodec.BufferInfo();
                // Drains every output buffer ready within the timeout after each input. The loop
                // ends on InfoTryAgainLater or once the renderer is disposed.
                var outIndex = codec.DequeueOutputBuffer(bufferInfo, CodecTimeout);
                while (outIndex != ((int) MediaCodec.InfoTryAgainLater) && !_disposables.IsDisposed)
                {
                    switch (outIndex)
                    {
                        case (int) MediaCodec.InfoOutputBuffersChanged:
                            break;

                        case (int) MediaCodec.InfoOutputFormatChanged:
                            var format = codec.OutputFormat;
                            break;

                        default:
                            if (outIndex >= 0)
                            {
                                // Buffers with data are rendered to the surface on release. Empty
                                // ones are only returned to the codec.
                                var doRender = bufferInfo.Size > 0;
                                if (!_disposables.IsDisposed)
                                    codec.ReleaseOutputBuffer(outIndex, doRender);
                            }

                            break;
                    }

                    if (!_disposables.IsDisposed)
                        outIndex = codec.DequeueOutputBuffer(bufferInfo, CodecTimeout);
                }
            }
            catch (MediaCodec.CryptoException ce)
            {
                // Codec-state errors, which are expected while the pipeline is being torn down,
                // are logged at debug level. Anything else is logged as an error, and the sample
                // is dropped either way.
                _logger.Log(ce.ToString(), LogLevel.Debug);
            }
            catch (Java.Lang.IllegalStateException ie)
            {
                _logger.Log(ie.ToString(), LogLevel.Debug);
            }
            catch (Exception e)
            {
                _logger.Log(e.ToString(), LogLevel.Error);
            }
        }
        
        /// <summary>
        /// Stops the decoding pipeline and returns true so the TextureView releases the
        /// SurfaceTexture.
        /// </summary>
        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            // This stops the codec and releases the Surface through the handle built in
            // OnSurfaceTextureAvailable.
            _sampleDisposable?.Dispose();
            return true;
        }

        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
        }

        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
        }

        #region IDisposer

        /// <summary>
        /// Adds an item to the composite. CompositeDisposable disposes an item at once if it is
        /// added after the composite itself has been disposed.
        /// </summary>
        public void DisposeMeToo(IDisposable disposable) => _disposables.Add(disposable);

        /// <summary>
        /// Both dispose paths dispose the base renderer and then the composite, which turns
        /// IsDisposed true for Render.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _disposables.Dispose();
        }

        public new void Dispose()
        {
            base.Dispose();
            _disposables.Dispose();
        }

        public bool IsDisposed => _disposables.IsDisposed;

        #endregion

        private static bool RawEquals(byte[] a1, byte[] a2)
        {
            // Two nulls count as equal, and one null as different. Otherwise the arrays must match
            // in length and in every byte.
            if (a1 == null || a2 == null)
                return a1 == a2;

            if (a1.Length != a2.Length)
                return false;

            for (var i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i])
                    return false;
            }

            return true;
        }
    }
}
