using System;
namespace IPClient.Interfaces
{
    public interface INews
    {
        // This should differentiate the news that have been distributed from the ones that have not yet. If
        // you use the date for this, the slightest change on the date (introduced by time-zones for instance)
        // would make your news disappear forever.
        string ID { get; }

        /// <summary>
        /// Shown to users only; the ID, not this date, identifies the news item.
        /// </summary>
        DateTime Date { get; }

        String Title { get; }

        String Type { get; }

        String Text { get; }

        String PictureUrl { get; }

        String MediaUrl { get; }

        NewsStatus State { get; set; }

        /// <summary>
        /// Nullable, so a missing value must be handled apart from true or false.
        /// </summary>
        bool? DeletableByUser { get; }
    }
}
