/*
 * Declares loading the news list, marking one item as seen, and marking one item as deleted, which
 * returns a bool.
 */
using IPClient.Interfaces;
using System;
using System.Collections.Generic;

namespace quadaRa.Core.Services.News
{
    public interface INewsService
    {
        IObservable<List<INews>> GetNews();
        void MarkAsSeen(INews news);
        bool MarkAsDeleted(INews msg);
    }
}
