/*
 * Opens a feedback email through Xamarin.Essentials, with the device log and the gateway log
 * optionally attached. SendFeedback checks the general setting, writes each log it can fetch to a
 * file in the cache directory, and passes those paths to SendEmail. The subject and body come from
 * the text provider, and the app version and device info are filled into the body. A failure while
 * fetching logs or composing the email is logged and swallowed, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MvvmCross.Localization;
using quadaRa.Core.Models;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Api.Exceptions;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using Xamarin.Essentials;
using LogCategory = quadaRa.Core.Models.Logger.LogCategory;

namespace quadaRa.Core.Services
{
    public class FeedbackService : IFeedbackService
    {
        /// <summary>
        /// These names are fixed in the cache directory, and File.Create truncates, so each
        /// feedback run overwrites the files from the run before.
        /// </summary>
        private const string DeviceLogName = "logs.zip";
        private const string GatewayLogName = "GatewayLog.txt";

        private readonly ILogger _logger;
        private readonly ISettingsService _settingsService;
        private readonly IVersionService _versionService;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IGalreRo _galreRo;
        private readonly ICommonApi _commonApi;
        private readonly IMvxTextProvider _textProvider;

        public FeedbackService(
            ILogger logger, 
            ISettingsService settingsService,
            IMvxTextProvider textProvider,
            IVersionService versionService,
            IDeviceInfoService deviceInfoService,
            IGalreRo galreRo,
            ICommonApi commonApi
        )
        {
            _logger = logger;
            _settingsService = settingsService;
            _textProvider = textProvider;
            _versionService = versionService;
            _deviceInfoService = deviceInfoService;
            _galreRo = galreRo;
            _commonApi = commonApi;
        }
        
        public async Task SendFeedback(IAccount account)
        {
            if (_settingsService.CurrentSettings.CurrentGeneralSettings.AttachLogOnFeedbackOrCrash)
            {
                // A log is added only when its getter returned a path, so the list may hold zero,
                // one or two attachments.
                IList<string> payload = new List<string>();

                var fn = await GetDeviceLog();
                if (fn != null)
                    payload.Add(fn);

                fn = await GetGatewayLog(account);
                if (fn != null)
                    payload.Add(fn);
                
                _logger.Log($"---------------------------------- Sending Feedback [{DateTime.Now:dd/MM/yyyy HH:mm:ss}] log attached ----------------------------------");
                await SendEmail(payload);
            }
            else
            {
                _logger.Log("user disabled attachment of log file for feedback");
                await SendEmail();
            }
        }

        /// <summary>
        /// Sends without attachments and does not read the attach-log setting.
        /// </summary>
        public async Task SendDemoFeedback()
        {
            await SendEmail();
        }

        private string GetEmailBody()
        {
            return _textProvider.Translate("FeedbackEmailBody",
                _versionService.GetCurrentVersion().GetVersion().ToString(),
                _deviceInfoService.DeviceInfoString
                );
        }
        
        /// <summary>
        /// Writes the compressed logs to the cache directory and returns the file path. An empty
        /// stream or any exception returns null.
        /// </summary>
        private async Task<string?> GetDeviceLog()
        {
            try
            {
                using var logsZipStream = await _logger.GetCompressedLogs();

                if (logsZipStream.Length > 0)
                {
                    var fn = Path.Combine(FileSystem.CacheDirectory, DeviceLogName);

                    using var fileStream = File.Create(fn);

                    await logsZipStream.CopyToAsync(fileStream);

                    return fn;
                }
            }
            catch (Exception e)
            {
                _logger.Log($"Could not load local log files: {e}");
            }
            
            return null;
        }

        private async Task<string?> GetGatewayLog(IAccount account)
        {
            try
            {
                // The path is fixed before the request, but the file is created only after GetLog
                // returns a stream, so a failed request creates no new file.
                var fn = Path.Combine(FileSystem.CacheDirectory, GatewayLogName);

                using var logsZipStream = await _commonApi.GetLog(account);

                using var fileStream = File.Create(fn);

                await logsZipStream.CopyToAsync(fileStream);

                return fn;
            }
            catch (Exception e)
            {
                _logger.Log($"could not get logs from gateway: {e}", category: LogCategory.Network);
            }

            return null;
        }

        private async Task SendEmail(IEnumerable<string>? attachmentsPaths = null)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = _textProvider.GetText(null, null, "FeedbackEmailTitle"),
                    Body = GetEmailBody(),
                    To = new List<string> { "feedback@vendor.example" }
                };

                // A null list sends the message with no attachments; otherwise each path becomes
                // one EmailAttachment.
                if (attachmentsPaths != null)
                {
                    foreach (var path in attachmentsPaths)
                    {
                        message.Attachments.Add(new EmailAttachment(path));
                    }
                }

                // ComposeAsync opens the platform mail composer and does not report whether the
                // user sent the message.
                await Email.ComposeAsync(message);
            }
            catch (Exception e)
            {
                _logger.Log($"Could compose email: {e}");
            }
        }
    }
}
