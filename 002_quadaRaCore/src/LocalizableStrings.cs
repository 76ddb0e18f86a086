using MvvmCross;
using MvvmCross.Localization;

namespace quadaRa.Core
{
    /// <summary>
    /// Keys of the app's texts that the code names through constants; each value is the key that
    /// the text provider looks up.
    /// </summary>
    public static class LocalizableStrings
    {
        public const string Cancel = nameof(Cancel);
        public const string CallListDate = nameof(CallListDate);
        public const string DefaultDateFormat = nameof(DefaultDateFormat);
        public const string DefaultTimeFormat = nameof(DefaultTimeFormat);
        public const string RemovedOn = nameof(RemovedOn);
        public const string ShipmentRemovalPinCopy = nameof(ShipmentRemovalPinCopy);
        public const string ShipmentRemove = nameof(ShipmentRemove);
        public const string ShipmentRemovalPinCopied = nameof(ShipmentRemovalPinCopied);
        public const string ShipmentRemovalPinCopyFailed = nameof(ShipmentRemovalPinCopyFailed);
        public const string SmartHomeButtonToastText = nameof(SmartHomeButtonToastText);
    }

    /// <summary>
    /// Texts that the pages built in code set directly, read through the text provider.
    /// </summary>
    public static class Trans
    {
        public static string Edit_Connect => Mvx.IoCProvider.Resolve<IMvxTextProvider>().GetText(null, null, nameof(Edit_Connect));
    }
}
