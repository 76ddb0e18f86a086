// Stand-in for MvvmCross.Forms (namespaces .Core, .Views, .Presenters, .Presenters.Attributes and
// .Bindings, which the XAML names with assembly=MvvmCross.Forms): the Forms application base, the pages
// and views bound to a view model, and the page presenter that puts pages on the application's
// navigation stack. Written from the calls in 002_quadaRaCore and 003_quadaRaDroid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Xamarin.Forms;

namespace MvvmCross.Forms.Core
{
    public class MvxFormsApplication : Application
    {
    }
}

namespace MvvmCross.Forms.Views
{
    /// <summary>
    /// A page whose DataContext (its BindingContext) is its view model. The view model hears
    /// ViewAppearing/ViewAppeared and ViewDisappearing/ViewDisappeared as the page appears and disappears.
    /// </summary>
    public class MvxContentPage : ContentPage, IMvxView, IMvxBindingContextOwner
    {
        public object DataContext
        {
            get => BindingContext;
            set => BindingContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            OnViewModelSet();
        }

        /// <summary>Called whenever the view model (the binding context) is set.</summary>
        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnAppearing()
        {
            var viewModel = ViewModel;
            viewModel?.ViewAppearing();
            base.OnAppearing();
            viewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            var viewModel = ViewModel;
            viewModel?.ViewDisappearing();
            base.OnDisappearing();
            viewModel?.ViewDisappeared();
        }
    }

    public class MvxContentPage<TViewModel> : MvxContentPage where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => DataContext as TViewModel;
            set => DataContext = value;
        }
    }

    /// <summary>A view (such as a tab's content) whose DataContext (its BindingContext) is its view model.</summary>
    public class MvxContentView : ContentView, IMvxView, IMvxBindingContextOwner
    {
        public object DataContext
        {
            get => BindingContext;
            set => BindingContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            OnViewModelSet();
        }

        /// <summary>Called whenever the view model (the binding context) is set.</summary>
        protected virtual void OnViewModelSet()
        {
        }
    }

    public class MvxContentView<TViewModel> : MvxContentView where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => DataContext as TViewModel;
            set => DataContext = value;
        }
    }
}

namespace MvvmCross.Forms.Presenters
{
    /// <summary>The platform presenter that hosts the Forms application.</summary>
    public interface IMvxFormsViewPresenter : IMvxViewPresenter
    {
        Application FormsApplication { get; set; }
        IMvxFormsPagePresenter FormsPagePresenter { get; set; }
        bool ShowPlatformHost(Type hostViewModel = null);
        bool ClosePlatformViews();
    }

    /// <summary>The presenter that shows view models as Forms pages.</summary>
    public interface IMvxFormsPagePresenter : IMvxViewPresenter
    {
        void RegisterAttributeTypes();
    }

    /// <summary>
    /// Shows a view model as a page: the page type comes from the registered IMvxViewsContainer, else
    /// from the name (XxxViewModel to XxxPage); the page is built through its parameterless constructor,
    /// gets the view model as DataContext (then ViewCreated) and is pushed on the application's
    /// NavigationPage, which becomes the MainPage when there is none. Close removes the page showing
    /// the view model, except the root page.
    /// </summary>
    public class MvxFormsPagePresenter : MvxAttributeViewPresenter, IMvxFormsPagePresenter
    {
        public MvxFormsPagePresenter(IMvxFormsViewPresenter platformPresenter)
        {
            PlatformPresenter = platformPresenter;
        }

        public IMvxFormsViewPresenter PlatformPresenter { get; set; }

        public virtual Application FormsApplication => PlatformPresenter?.FormsApplication ?? Application.Current;

        public override async Task<bool> Show(MvxViewModelRequest request)
        {
            var viewModel = request is MvxViewModelInstanceRequest instanceRequest
                ? instanceRequest.ViewModelInstance
                : (Mvx.IoCProvider.TryResolve(out IMvxViewModelLoader loader) ? loader : new MvxViewModelLoader())
                    .LoadViewModel(request, null);

            var page = CreatePage(viewModel);
            viewModel.ViewCreated();

            var navigationPage = GetPageOfType<NavigationPage>();
            if (navigationPage != null)
            {
                await navigationPage.PushAsync(page);
            }
            else
            {
                var application = FormsApplication
                                  ?? throw new InvalidOperationException("There is no Xamarin.Forms application to show pages in.");
                application.MainPage = new NavigationPage(page);
            }
            return true;
        }

        public override async Task<bool> Close(IMvxViewModel viewModel)
        {
            var navigation = GetPageOfType<NavigationPage>()?.Navigation;
            var stack = navigation?.NavigationStack;
            var page = stack?.LastOrDefault(p => p.BindingContext == viewModel);
            if (page == null || stack.Count <= 1)
                return false;

            if (page == stack.Last())
                await navigation.PopAsync();
            else
                navigation.RemovePage(page);
            return true;
        }

        /// <summary>The first page of type TPage in the tree under rootPage (the MainPage by default), or null.</summary>
        protected virtual TPage GetPageOfType<TPage>(Page rootPage = null) where TPage : Page
        {
            rootPage ??= FormsApplication?.MainPage;
            switch (rootPage)
            {
                case TPage page:
                    return page;
                case NavigationPage navigationPage:
                    return GetPageOfType<TPage>(navigationPage.CurrentPage);
                case FlyoutPage flyoutPage:
                    return GetPageOfType<TPage>(flyoutPage.Detail) ?? GetPageOfType<TPage>(flyoutPage.Flyout);
                case MultiPage<Page> multiPage:
                    return multiPage.Children.Select(child => GetPageOfType<TPage>(child)).FirstOrDefault(found => found != null);
                default:
                    return null;
            }
        }

        protected virtual Page CreatePage(IMvxViewModel viewModel)
        {
            var viewModelType = viewModel.GetType();
            var pageType = GetPageType(viewModelType)
                           ?? throw new InvalidOperationException($"No page is known for {viewModelType.FullName}.");
            Page page;
            try
            {
                page = (Page)Activator.CreateInstance(pageType);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (page is IMvxView view)
                view.DataContext = viewModel;
            else
                page.BindingContext = viewModel;
            return page;
        }

        protected virtual Type GetPageType(Type viewModelType)
        {
            if (Mvx.IoCProvider.TryResolve(out IMvxViewsContainer container))
            {
                var viewType = container.GetViewType(viewModelType);
                if (viewType != null)
                    return viewType;
            }

            if (!viewModelType.Name.EndsWith("ViewModel"))
                return null;
            var pageName = viewModelType.Name.Substring(0, viewModelType.Name.Length - "ViewModel".Length) + "Page";
            var assemblies = new List<Assembly> { viewModelType.Assembly };
            if (FormsApplication != null)
                assemblies.Add(FormsApplication.GetType().Assembly);
            return assemblies.Distinct()
                .SelectMany(MvxViewModelViewTypeFinder.SafeTypes)
                .FirstOrDefault(t => t.Name == pageName && typeof(Page).IsAssignableFrom(t) && !t.IsAbstract
                                     && t.GetConstructor(Type.EmptyTypes) != null);
        }
    }
}

namespace MvvmCross.Forms.Presenters.Attributes
{
    // Kept only so that 002's `using MvvmCross.Forms.Presenters.Attributes;` resolves; no attribute is used.
    internal static class NamespacePlaceholder
    {
    }
}

namespace MvvmCross.Forms.Bindings
{
    // Kept only so that the XAML's xmlns (clr-namespace:MvvmCross.Forms.Bindings) and 003's using
    // resolve; no binding extension is used.
    internal static class NamespacePlaceholder
    {
    }
}
