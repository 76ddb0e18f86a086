using System;

namespace quadaRa.Core.ViewModels.Items
{
    /// <summary>
    /// An entry of the home event list: a door call or a news item.
    /// </summary>
    public interface IEvent
    {
        DateTime Date { get; }
        bool DeletableByUser { get; }
        bool IsUnseen { get; }
        bool IsSelected { get; set; }
    }

    /// <summary>
    /// Which events the home list shows.
    /// </summary>
    [Flags]
    public enum FilterMask
    {
        Unseen = 1,
        Viewed = 2
    }
}
