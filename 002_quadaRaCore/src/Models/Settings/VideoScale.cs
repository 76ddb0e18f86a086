/*
 * Holds a video scale type, compares instances by that type and shows it as localized text.
 */
namespace quadaRa.Core.Models.Settings
{
    public class VideoScale
    {
        public VideoScaleType Type { get; set; }

        public override bool Equals(object obj)
        {
            var newScale = obj as VideoScale;
            return newScale != null && newScale.Type == Type;
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode();
        }

        public override string ToString()
        {
            // Looks up the key VideoScaleType_ plus the enum name, e.g. VideoScaleType_Fit, and
            // resolves the text provider from the container on each call.
            return MvvmCross.Mvx.IoCProvider.Resolve<MvvmCross.Localization.IMvxTextProvider>().GetText(null, null, $"VideoScaleType_{Type}");
        }
    }
}
