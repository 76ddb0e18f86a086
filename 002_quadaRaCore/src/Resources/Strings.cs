namespace quadaRa.Core.Resources
{
    /// <summary>
    /// Holder of the app's texts, imported with `using static`; the texts themselves are read
    /// through the text provider, so it declares no member of its own.
    /// </summary>
    public static class Strings
    {
    }
}
