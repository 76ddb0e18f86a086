namespace quadaRa.Core.Pages
{
    /// <summary>
    /// The orientation of the device when a watch door video appears.
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// Landscape is 0 here, unlike Settings.ScreenOrientation, where 0 is None.
        /// </summary>
        Landscape,
        Portrait
    }
}
