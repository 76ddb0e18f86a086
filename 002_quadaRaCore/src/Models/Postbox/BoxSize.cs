/*
 * Box sizes from XS to XL with values 0 through 4.
 */
namespace quadaRa.Core.Models.Postbox
{
    public enum BoxSize
    {
        XS = 0,
        S = 1,
        M = 2,
        L = 3,
        XL = 4
    }
}
