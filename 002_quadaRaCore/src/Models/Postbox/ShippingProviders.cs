/*
 * String constants for shipping provider names, including Custom; the values are the literal
 * strings shown, e.g. "DHL".
 */
namespace quadaRa.Core.Models.Postbox
{
    public static class ShippingProviders
    {
        public const string Custom = "Custom";
        public const string Dhl = "DHL";
        public const string Hermes = "Hermes";
        public const string Dpd = "DPD";
        public const string Ups = "UPS";
        public const string Gls = "GLS";
        public const string Amazon = "Amazon";
    }
}
