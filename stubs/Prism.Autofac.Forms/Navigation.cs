// Stand-in for Prism.Forms navigation: URIs of registered page names resolved from the
// container, each page given its view model with an INavigationService bound to that page, and
// the navigation and page-lifecycle calls made on those view models.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.AppModel
{
    public interface IPageLifecycleAware
    {
        void OnAppearing();

        void OnDisappearing();
    }
}

namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        static Func<Type, Type> resolver = viewType => null;

        /// <summary>
        /// The resolver gives the view model type of a page type, or null for none.
        /// </summary>
        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> viewTypeToViewModelTypeResolver)
            => resolver = viewTypeToViewModelTypeResolver;

        internal static Type Resolve(Type viewType) => resolver(viewType);
    }
}

namespace Prism.Navigation
{
    public enum NavigationMode
    {
        Back,
        New
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatingAware, INavigatedAware
    {
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);

        T GetValue<T>(string key);
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal NavigationMode Mode;

        public void Add(string key, object value) => values.Add(key, value);

        /// <summary>
        /// The value under key, or default(T) when there is none.
        /// </summary>
        public T GetValue<T>(string key) => values.TryGetValue(key, out var value) ? (T)value : default(T);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NavigationParametersExtensions
    {
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters)
            => ((NavigationParameters)parameters).Mode;
    }

    public interface INavigationService
    {
        Task NavigateAsync(string name);

        Task NavigateAsync(string name, INavigationParameters parameters);

        Task NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated);

        Task GoBackAsync();
    }

    /// <summary>
    /// Navigates from the page it is bound to (none for the application's own service, whose
    /// URIs are all absolute).
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        static readonly ConditionalWeakTable<Page, object> viewModels = new ConditionalWeakTable<Page, object>();

        readonly IContainerExtension container;

        Page page;

        public PageNavigationService(IContainerExtension container)
        {
            this.container = container;
        }

        static INavigation AppNavigation => Application.Current.MainPage?.Navigation;

        public Task NavigateAsync(string name) => NavigateAsync(name, null, null, true);

        public Task NavigateAsync(string name, INavigationParameters parameters) => NavigateAsync(name, parameters, null, true);

        public async Task NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var args = (NavigationParameters)(parameters ?? new NavigationParameters());
            args.Mode = NavigationMode.New;
            var absolute = page == null || name.StartsWith("/") || name.StartsWith("app:");
            var segments = (name.StartsWith("app:") ? name.Substring(4) : name).Split('/', StringSplitOptions.RemoveEmptyEntries);
            var removals = segments.TakeWhile(s => s == "..").Count();
            var pages = segments.Skip(removals).Select(CreatePage).ToList();
            var from = CurrentPage();

            foreach (var made in pages)
                (ViewModelOf(made) as INavigatingAware)?.OnNavigatingTo(args);

            // A page after a NavigationPage is its root; one after a MasterDetailPage its detail.
            for (var i = 1; i < pages.Count; i++)
            {
                if (pages[i - 1] is NavigationPage root)
                    await root.PushAsync(pages[i], false);
                else if (pages[i - 1] is MasterDetailPage masterDetail)
                    masterDetail.Detail = pages[i];
            }

            var navigationPage = page?.Parent as NavigationPage;
            if (absolute)
            {
                while (AppNavigation?.ModalStack.Count > 0)
                    await AppNavigation.PopModalAsync(false);
                Application.Current.MainPage = pages[0];
            }
            else if (useModalNavigation == true)
            {
                await AppNavigation.PushModalAsync(pages[0], false);
            }
            else if (page is MasterDetailPage menu)
            {
                menu.Detail = pages[0];
                menu.IsPresented = false;
            }
            else if (navigationPage != null && !(pages[0] is NavigationPage))
            {
                await navigationPage.PushAsync(pages[0], false);
            }
            else
            {
                await AppNavigation.PushModalAsync(pages[0], false);
            }

            // Any other page goes onto its predecessor's navigation stack, or modally.
            for (var i = 1; i < pages.Count; i++)
            {
                if (pages[i - 1] is NavigationPage || pages[i - 1] is MasterDetailPage)
                    continue;
                if (pages[i - 1].Parent is NavigationPage stack)
                    await stack.PushAsync(pages[i], false);
                else
                    await AppNavigation.PushModalAsync(pages[i], false);
            }

            // Each leading "../" removes the page navigated from, then the one below it.
            var removed = page;
            for (var i = 0; i < removals && removed?.Parent is NavigationPage owner; i++)
            {
                var stack = owner.Navigation.NavigationStack.ToList();
                owner.Navigation.RemovePage(removed);
                removed = stack.IndexOf(removed) > 0 ? stack[stack.IndexOf(removed) - 1] : null;
            }

            if (from != null)
                (ViewModelOf(from) as INavigatedAware)?.OnNavigatedFrom(args);
            foreach (var made in pages)
                (ViewModelOf(made) as INavigatedAware)?.OnNavigatedTo(args);
        }

        /// <summary>
        /// Pops the bound page's navigation stack, or the top modal page when the page is the
        /// root of its stack or in none.
        /// </summary>
        public async Task GoBackAsync()
        {
            var args = new NavigationParameters { Mode = NavigationMode.Back };
            if (page?.Parent is NavigationPage navigationPage && navigationPage.Navigation.NavigationStack.Count > 1)
                await navigationPage.PopAsync(false);
            else if (AppNavigation?.ModalStack.Count > 0)
                await AppNavigation.PopModalAsync(false);
            else
                return;

            (ViewModelOf(page) as INavigatedAware)?.OnNavigatedFrom(args);
            (ViewModelOf(CurrentPage()) as INavigatedAware)?.OnNavigatedTo(args);
        }

        /// <summary>
        /// The page on screen: the top modal page or the main page, through navigation pages to
        /// their current page and master-detail pages to their detail.
        /// </summary>
        internal static Page CurrentPage()
        {
            var modals = AppNavigation?.ModalStack;
            var shown = modals?.Count > 0 ? modals[modals.Count - 1] : Application.Current?.MainPage;
            while (shown is NavigationPage || shown is MasterDetailPage)
                shown = (shown as NavigationPage)?.CurrentPage ?? (shown as MasterDetailPage)?.Detail;
            return shown;
        }

        static object ViewModelOf(Page view) => view != null && viewModels.TryGetValue(view, out var viewModel) ? viewModel : null;

        Page CreatePage(string name)
        {
            var view = container.ResolvePage(name) ?? throw new InvalidOperationException($"No page is registered for navigation as {name}.");
            var viewModelType = ViewModelLocationProvider.Resolve(view.GetType());
            if (viewModelType != null)
            {
                var viewModel = container.Resolve(viewModelType, (typeof(INavigationService), new PageNavigationService(container) { page = view }));
                view.BindingContext = viewModel;
                viewModels.Add(view, viewModel);
                view.Appearing += (sender, e) => (viewModel as IPageLifecycleAware)?.OnAppearing();
                view.Disappearing += (sender, e) => (viewModel as IPageLifecycleAware)?.OnDisappearing();
            }
            return view;
        }
    }
}
