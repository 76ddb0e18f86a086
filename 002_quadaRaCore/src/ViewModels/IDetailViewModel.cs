namespace quadaRa.Core.ViewModels
{
    /// <summary>
    /// Marks a view model that shows the details of one event (a call or a news item).
    /// </summary>
    public interface IDetailViewModel
    {
    }

    /// <summary>
    /// What a detail view model did with its event, returned when it closes.
    /// </summary>
    public enum EventAction
    {
        Open,
        Deleted,
        Viewed
    }
}
