/*
 * Presents one news entry for the event list: title, text, type, date, optional picture and video,
 * read state and selection. Image and video sources are built from the entry's URLs each time they
 * are read. Two items are equal when their string IDs match.
 */
using System;
using System.Net.Http;
using IPClient.Interfaces;
using MvvmCross.ViewModels;
using Octane.Xamarin.Forms.VideoPlayer;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Utils;
using Xamarin.Forms;

namespace quadaRa.Core.ViewModels.Items
{
    public class NewsItem : BaseItemViewModel<INews>, IEvent
    {
        public NewsItem(INews news) : base(news)
        {
        }

        public string ID => Item.ID;
        public string Title => Item.Title;
        public string Text => Item.Text;
        public string Type => Item.Type;
        public DateTime Date => Item.Date;

        public ImageSource PictureURL
        {
            get
            {
                // A blank URL yields no image. Otherwise a new UriImageSource is built on each
                // read and caches the download for one day. The string must be an absolute URI,
                // because new Uri rejects a relative one.
                if (!string.IsNullOrWhiteSpace(Item.PictureUrl))
                {
                    return new UriImageSource
                    {
                        Uri = new Uri(Item.PictureUrl),
                        CachingEnabled = true,
                        CacheValidity = TimeSpan.FromDays(1)
                    };
                }
                return null;
            }
        }

        public VideoSource MediaURL
        {
            get
            {
                // Same rule as PictureURL: a blank URL gives null, and any other string must parse
                // as an absolute URI.
                if (!string.IsNullOrWhiteSpace(Item.MediaUrl))
                    return VideoSource.FromUri(new Uri(Item.MediaUrl));

                return null;
            }
        }

        /// <summary>
        /// An entry that leaves this flag unset is treated as not deletable.
        /// </summary>
        public bool DeletableByUser => Item.DeletableByUser ?? false;

        public NewsStatus State { 
            get => Item.State; 
            set { Item.State = value; RaisePropertyChanged(() => State); }
        }

        public bool IsUnseen => State == NewsStatus.Unseen;

        public string DateString => Translate(Core.LocalizableStrings.CallListDate, Date.ToString(Translate(Core.LocalizableStrings.DefaultDateFormat)), Date.ToString(Translate(Core.LocalizableStrings.DefaultTimeFormat)));

        public string OnlyDateString => Date.ToString(Translate(Core.LocalizableStrings.DefaultDateFormat));

        public string OnlyTimeString => Date.ToString(Translate(Core.LocalizableStrings.DefaultTimeFormat));

        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// Equality and the hash code both use the ID, so two wrappers of the same entry count as
        /// one item.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is NewsItem item)
            {
                return item.ID == ID;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

    }
}
