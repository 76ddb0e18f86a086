/*
 * Grid that keeps its height-to-width proportion at Ratio, using an IOrientationDetectionService
 * resolved from the MvvmCross container. After each size allocation it compares the actual
 * proportion with Ratio. If they differ by more than 2%, it requests a corrected size, keeping the
 * height in landscape and the width otherwise.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using quadaRa.Core.Services;

namespace quadaRa.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class FixedRatioGrid : Grid
    {
        private Services.IOrientationDetectionService _orientationService;

        public double Ratio { get; set; }

        public FixedRatioGrid() 
        {
            _orientationService = MvvmCross.Mvx.IoCProvider.Resolve<Services.IOrientationDetectionService>();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Sizes of zero or less are skipped, which also avoids dividing by a zero width.
            if (height > 0 && width > 0)
            {
                double r = (double)height / (double)width;
                if (r > Ratio * 1.02 || r < Ratio * 0.98)
                {
                    if (_orientationService.CurrentOrientation.HasLandscape())
                    {
                        HorizontalOptions = LayoutOptions.Center;                        
                        VerticalOptions = LayoutOptions.FillAndExpand;
                        // With Ratio 1.5 and a 200 by 400 allocation, r is 2. Portrait then
                        // requests 200 by 300, and landscape about 266.7 by 400.
                        width = height / Ratio;
                    }
                    else
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand;                        
                        VerticalOptions = LayoutOptions.StartAndExpand;
                        height = width * Ratio;
                    }

                    WidthRequest = width;
                    HeightRequest = height;
                }
            }
        }
    }
}
