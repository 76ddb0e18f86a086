namespace quadaRa.Core.Resources.Values
{
    /// <summary>
    /// Text keys shared by several screens; callers pass their names to the text provider.
    /// </summary>
    public static class CommonStrings
    {
        public const string LoginConfiguration = nameof(LoginConfiguration);
        public const string OK = nameof(OK);
    }
}
