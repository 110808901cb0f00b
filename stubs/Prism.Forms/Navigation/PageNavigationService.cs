// Stand-in for Prism.Navigation.INavigationService and its page-based implementation, written from the app's calls.
// A path is "/"-separated page names, each optionally followed by "?a=b&c=d":
// - a string starting with "/" or an absolute Uri replaces Application.MainPage with the pages built from the path;
// - anything else (a relative Uri starting with "/" included) is relative to the page the service is bound to: a
//   MasterDetailPage gets a new Detail (a path starting with a NavigationPage, or a Detail that is none), otherwise
//   the pages are pushed onto the NavigationPage holding the page (for a MasterDetailPage, its Detail).
// Within a path, a page follows the previous one as its NavigationPage's root or pushed page, or as a MasterDetailPage's Detail.
// Every page built gets OnNavigatedTo (New) with the parameters given plus its segment's query; the page left gets
// OnNavigatedFrom. A pop (GoBackAsync or the system back button) gives OnNavigatedTo (Back) to the page revealed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        Task NavigateAsync(string name);

        Task NavigateAsync(string name, INavigationParameters parameters);

        Task NavigateAsync(Uri uri);

        Task NavigateAsync(Uri uri, INavigationParameters parameters);

        Task GoBackAsync();

        Task GoBackAsync(INavigationParameters parameters);
    }

    public class PageNavigationService : INavigationService
    {
        static readonly Dictionary<string, Type> PageTypes = new Dictionary<string, Type>();

        // The NavigationPage that GoBackAsync is popping and the parameters for the page it reveals.
        static (NavigationPage Page, INavigationParameters Parameters) _pendingBack;

        readonly IContainerProvider _container;

        public PageNavigationService(IContainerProvider container)
        {
            _container = container;
        }

        /// <summary>The page navigation is relative to; null means the page on screen.</summary>
        internal Page Page { get; set; }

        internal static void RegisterPage(string name, Type pageType) => PageTypes[name] = pageType;

        internal static void ClearRegistrations() => PageTypes.Clear();

        /// <summary>Makes every pop of navigationPage notify the popped and the revealed page (once per page).</summary>
        internal static void Track(NavigationPage navigationPage)
        {
            navigationPage.Popped -= OnPopped;
            navigationPage.Popped += OnPopped;
        }

        /// <summary>Tracks every NavigationPage in the page tree under page.</summary>
        internal static void TrackAll(Page page)
        {
            switch (page)
            {
                case NavigationPage navigationPage:
                    Track(navigationPage);
                    foreach (var child in navigationPage.Navigation.NavigationStack)
                    {
                        TrackAll(child);
                    }

                    break;
                case MasterDetailPage masterDetail:
                    TrackAll(masterDetail.Master);
                    TrackAll(masterDetail.Detail);
                    break;
                case TabbedPage tabbed:
                    foreach (var child in tabbed.Children)
                    {
                        TrackAll(child);
                    }

                    break;
            }
        }

        public Task NavigateAsync(string name) => NavigateAsync(name, null);

        public Task NavigateAsync(string name, INavigationParameters parameters)
            => NavigateAsync(name, name.StartsWith("/"), parameters);

        public Task NavigateAsync(Uri uri) => NavigateAsync(uri, null);

        public Task NavigateAsync(Uri uri, INavigationParameters parameters)
            => uri.IsAbsoluteUri
                ? NavigateAsync(uri.PathAndQuery, true, parameters)
                : NavigateAsync(uri.OriginalString, false, parameters);

        public Task GoBackAsync() => GoBackAsync(null);

        public async Task GoBackAsync(INavigationParameters parameters)
        {
            var navigationPage = FindNavigationPage(Page ?? CurrentPage(Application.Current.MainPage));
            if (navigationPage == null || navigationPage.Navigation.NavigationStack.Count < 2)
            {
                return;
            }

            Track(navigationPage);
            _pendingBack = (navigationPage, parameters);
            try
            {
                await navigationPage.PopAsync();
            }
            finally
            {
                _pendingBack = default;
            }
        }

        async Task NavigateAsync(string path, bool absolute, INavigationParameters parameters)
        {
            var segments = path.Split('/').Where(s => s.Length > 0).ToList();
            if (segments.Count == 0)
            {
                return;
            }

            var built = new List<(Page Page, NavigationParameters Parameters)>();
            Page left;
            if (absolute)
            {
                left = CurrentPage(Application.Current.MainPage);
                Application.Current.MainPage = await BuildAsync(segments, parameters, built);
            }
            else
            {
                var from = Page ?? CurrentPage(Application.Current.MainPage);
                if (from is MasterDetailPage masterDetail
                    && (!(masterDetail.Detail is NavigationPage) || typeof(NavigationPage).IsAssignableFrom(GetPageType(SegmentName(segments[0])))))
                {
                    left = CurrentPage(masterDetail.Detail);
                    masterDetail.Detail = await BuildAsync(segments, parameters, built);
                    masterDetail.IsPresented = false;
                }
                else
                {
                    var navigationPage = FindNavigationPage(from)
                        ?? throw new InvalidOperationException($"Cannot navigate to '{path}': {from.GetType().Name} is in no NavigationPage.");
                    left = navigationPage.CurrentPage;
                    foreach (var segment in segments)
                    {
                        var page = CreatePage(segment, parameters, built);
                        await navigationPage.PushAsync(page);
                    }
                }
            }

            var fromParameters = Copy(parameters, NavigationMode.New);
            if (left != null)
            {
                Notify(left, aware => aware.OnNavigatedFrom(fromParameters));
            }

            foreach (var (page, pageParameters) in built)
            {
                Notify(page, aware => aware.OnNavigatedTo(pageParameters));
            }
        }

        /// <summary>Builds the pages of the path, each placed in the one before it, and returns the first.</summary>
        async Task<Page> BuildAsync(List<string> segments, INavigationParameters parameters, List<(Page, NavigationParameters)> built)
        {
            Page first = null;
            Page previous = null;
            foreach (var segment in segments)
            {
                var page = CreatePage(segment, parameters, built);
                if (previous == null)
                {
                    first = page;
                }
                else if (previous is MasterDetailPage masterDetail)
                {
                    masterDetail.Detail = page;
                }
                else
                {
                    var navigationPage = previous as NavigationPage ?? previous.Parent as NavigationPage
                        ?? throw new InvalidOperationException($"Cannot place '{segment}' after {previous.GetType().Name}: it is in no NavigationPage.");
                    await navigationPage.PushAsync(page);
                }

                previous = page;
            }

            return first;
        }

        Page CreatePage(string segment, INavigationParameters parameters, List<(Page, NavigationParameters)> built)
        {
            var name = SegmentName(segment);
            var pageType = GetPageType(name) ?? throw new ArgumentException($"No page is registered for navigation as '{name}'.");
            var page = pageType == typeof(NavigationPage) ? new NavigationPage() : (Page)_container.Resolve(pageType);
            if (!page.IsSet(ViewModelLocator.AutowireViewModelProperty))
            {
                ViewModelLocator.SetAutowireViewModel(page, true);
            }

            if (page is NavigationPage navigationPage)
            {
                Track(navigationPage);
            }

            var query = segment.IndexOf('?');
            var pageParameters = new NavigationParameters(query < 0 ? null : segment.Substring(query + 1));
            AddMissing(pageParameters, parameters);
            built.Add((page, pageParameters));
            return page;
        }

        static string SegmentName(string segment)
        {
            var query = segment.IndexOf('?');
            return Uri.UnescapeDataString(query < 0 ? segment : segment.Substring(0, query));
        }

        /// <summary>The type registered under name, else NavigationPage or a page type of that name in the app.</summary>
        static Type GetPageType(string name)
        {
            if (PageTypes.TryGetValue(name, out var pageType))
            {
                return pageType;
            }

            if (name == nameof(NavigationPage))
            {
                return typeof(NavigationPage);
            }

            return Application.Current.GetType().Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(Page).IsAssignableFrom(t));
        }

        /// <summary>The innermost page shown: through a MasterDetailPage's Detail and a NavigationPage's top page.</summary>
        static Page CurrentPage(Page page)
        {
            switch (page)
            {
                case MasterDetailPage masterDetail when masterDetail.Detail != null:
                    return CurrentPage(masterDetail.Detail);
                case NavigationPage navigationPage when navigationPage.CurrentPage != null:
                    return CurrentPage(navigationPage.CurrentPage);
                default:
                    return page;
            }
        }

        /// <summary>The NavigationPage holding page (for a MasterDetailPage, its Detail when that is one).</summary>
        static NavigationPage FindNavigationPage(Page page)
        {
            if (page is MasterDetailPage masterDetail)
            {
                return masterDetail.Detail as NavigationPage;
            }

            for (Element element = page; element != null; element = element.Parent)
            {
                if (element is NavigationPage navigationPage && !ReferenceEquals(navigationPage, page))
                {
                    return navigationPage;
                }
            }

            return null;
        }

        static void OnPopped(object sender, NavigationEventArgs e)
        {
            var navigationPage = (NavigationPage)sender;
            var parameters = Copy(ReferenceEquals(_pendingBack.Page, navigationPage) ? _pendingBack.Parameters : null, NavigationMode.Back);
            Notify(e.Page, aware => aware.OnNavigatedFrom(parameters));
            if (navigationPage.CurrentPage != null)
            {
                Notify(navigationPage.CurrentPage, aware => aware.OnNavigatedTo(parameters));
            }
        }

        static NavigationParameters Copy(INavigationParameters parameters, NavigationMode mode)
        {
            var copy = new NavigationParameters { Mode = mode };
            AddMissing(copy, parameters);
            return copy;
        }

        static void AddMissing(NavigationParameters target, INavigationParameters source)
        {
            if (source == null)
            {
                return;
            }

            foreach (var entry in source.Where(e => !target.ContainsKey(e.Key)))
            {
                target.Add(entry.Key, entry.Value);
            }
        }

        /// <summary>Calls the page and its view model, whichever take navigation calls.</summary>
        static void Notify(Page page, Action<INavigatedAware> call)
        {
            if (page is INavigatedAware awarePage)
            {
                call(awarePage);
            }

            if (page.BindingContext is INavigatedAware awareViewModel && !ReferenceEquals(awareViewModel, page))
            {
                call(awareViewModel);
            }
        }
    }
}
