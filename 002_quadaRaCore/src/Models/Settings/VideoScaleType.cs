/*
 * Video scaling modes; None, NoScale and NoScaling alias Original, and FactorMax aliases Fit.
 */
namespace quadaRa.Core.Models.Settings
{
    public enum VideoScaleType
    {
        Original = 0,
        FactorTwo = 1,
        FactorThree = 2,
        Fit = 3,
        None = Original,
        NoScale = Original,
        NoScaling = Original,
        FactorMax = Fit
    }
}
