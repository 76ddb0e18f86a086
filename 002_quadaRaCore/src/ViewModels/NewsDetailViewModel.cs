/*
 * Shows a single news item handed over as an INews through Prepare or Show, and exposes its fields
 * for binding. Preparing the page marks the item as seen. The action button deletes the item when
 * the news allows it. Closing the page returns an EventAction to the caller: Viewed when the user
 * goes back, and Deleted after a delete the news service accepted. The display properties read
 * _news directly, so Prepare must run before any of them is read.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using IPClient.Interfaces;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.News;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels.Items;
using Xamarin.Forms;

namespace quadaRa.Core.ViewModels
{
    public class NewsDetailViewModel : BaseNavigationViewModel, IMvxViewModel<INews, EventAction>, IDetailViewModel
    {
        private readonly ILogger _logger;
        private INews _news;
        private readonly INewsService _newsService;

        public NewsDetailViewModel(ILogger logger, INewsService newsService, IMvxLogProvider logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
            _logger = logger;
            _newsService = newsService;
            Title = Translate("News");

            // The action stays hidden until Prepare checks DeletableByUser. The "Delete" text is
            // set here so it is ready if Prepare shows the button.
            HasAction.Value = false;
            ActionText.Value = Translate("Delete");

            // Each action-button press calls Delete. The subscription is handed to DependsOn with
            // this view model.
            this.ActionCommand.Subscribe(_ => Delete()).DependsOn(this);

            State = new ReactiveProperty<NewsStatus>(this, nameof(State), default(NewsStatus), false);

            // Going back closes the page with EventAction.Viewed as the result.
            GoBackCommand = new ReactiveAsyncCommand(() => Return(EventAction.Viewed));
        }

        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();
                CanGoBack.Value = true;
            }
            catch (Exception e)
            {
                _logger.LogException(e, nameof(Initialize), category: LogCategory.Video);
            }
        }

        public void Prepare(INews parameter)
        {
            _news = parameter;
            // A null DeletableByUser counts as not deletable, so the button stays hidden.
            HasAction.Value = _news.DeletableByUser ?? false;
            SetViewed();
        }

        public void Show(NewsItem newsItem)
        {
            Prepare(newsItem.Item);
        }

        public string ID => _news.ID;

        public string NewsTitle => _news.Title;

        public string Text => _news.Text;

        public string Type => _news.Type;

        public bool DeletableByUser => _news.DeletableByUser ?? false;

        /// <summary>
        /// The date and time parts are formatted with translated format strings and then inserted
        /// into the translated "CallListDate" template.
        /// </summary>
        public string DateString => Translate("CallListDate", _news.Date.ToString(Translate("DefaultDateFormat")), _news.Date.ToString(Translate("DefaultTimeFormat")));

        public ReactiveProperty<NewsStatus> State { get; }

        public ImageSource PictureURL
        {
            get
            {
                // Null or whitespace URLs give no image. A non-empty value that is not a valid
                // absolute URI makes the Uri constructor throw.
                if (!string.IsNullOrWhiteSpace(_news.PictureUrl))
                    return ImageSource.FromUri(new Uri(_news.PictureUrl));
                return null;
            }
        }

        public Octane.Xamarin.Forms.VideoPlayer.VideoSource MediaURL
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_news.MediaUrl))
                    return Octane.Xamarin.Forms.VideoPlayer.VideoSource.FromUri(new Uri(_news.MediaUrl));
                return null;
            }
        }

        private void Delete()
        {
            // If the service refuses the delete, the item's state is left unchanged and the page
            // stays open.
            if (!_newsService.MarkAsDeleted(_news))
            {
                return;
            }

            _news.State = NewsStatus.deleted;
            Return(EventAction.Deleted);
        }

        private void SetViewed()
        {
            // An item that is already seen causes no service call, and State then keeps its
            // initial default value.
            if (_news.State == NewsStatus.seen)
            {
                return;
            }

            _newsService.MarkAsSeen(_news);
            _news.State = NewsStatus.seen;
            this.State.Value = _news.State;
        }

        private Task<bool> Return(EventAction result)
        {
            // Passes the result to the navigation service when this view model is closed.
            return NavigationService.Close(this, result);
        }
    }
}
