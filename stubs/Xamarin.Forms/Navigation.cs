// Stand-in for Xamarin.Forms: INavigation, reaching the enclosing NavigationPage (or the application's own stack).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        Task<Page> PopAsync();
        Task PushAsync(Page page);
        void RemovePage(Page page);
    }

    // A page inside a NavigationPage navigates that NavigationPage's stack; a page outside any uses the application's (modal) stack.
    internal sealed class NavigationProxy : INavigation
    {
        readonly Page page;
        public NavigationProxy(Page page) { this.page = page; }

        NavigationPage Nav()
        {
            for (Element e = page; e != null; e = e.Parent)
                if (e is NavigationPage np) return np;
            return null;
        }

        static Application App => Application.Current;

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) { var n = Nav(); return n != null ? n.PopAsync(animated) : PopModalAsync(animated); }
        public Task<Page> PopModalAsync(bool animated) => Task.FromResult(App?.PopModal());
        public Task PushAsync(Page p) => PushAsync(p, true);
        /// <summary>
        /// Outside any NavigationPage this stub pushes the page modally, where Xamarin.Forms on
        /// Android and iOS throws InvalidOperationException instead.
        /// </summary>
        public Task PushAsync(Page p, bool animated) { var n = Nav(); return n != null ? n.PushAsync(p, animated) : PushModalAsync(p, animated); }
        public Task PushModalAsync(Page p, bool animated) => App.PushModal(p);

        public void RemovePage(Page p)
        {
            var n = Nav();
            if (n != null) { n.RemovePage(p); return; }
            if (App != null && App.ModalStack.Contains(p) && App.TopPage == p) App.PopModal();
        }
    }
}
