// Stand-in for Rg.Plugins.Popup: popup pages shown above the app's pages, and their navigation.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get; set; }
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public bool HasKeyboardOffset { get; set; } = true;

        protected virtual void OnAppearingAnimationBegin() { }
        protected virtual void OnAppearingAnimationEnd() { }
        protected virtual void OnDisappearingAnimationBegin() { }
        protected virtual void OnDisappearingAnimationEnd() { }
        protected virtual Task OnAppearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation { }

    public enum MoveAnimationOptions { Center, Top, Bottom }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> popupStack = new List<PopupPage>();

        // Top of the screen is the last one.
        public IReadOnlyList<PopupPage> PopupStack => popupStack;

        /// <summary>
        /// The animate flag is ignored and no animation hook of the page runs; pushing a page
        /// already in the stack adds it again, where Rg.Plugins.Popup throws.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            popupStack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        /// <summary>
        /// An empty stack just completes here, while Rg.Plugins.Popup throws.
        /// </summary>
        public Task PopAsync(bool animate = true) => popupStack.Count == 0 ? Task.CompletedTask : RemovePageAsync(popupStack.Last(), animate);

        public async Task PopAllAsync(bool animate = true)
        {
            while (popupStack.Count > 0)
                await PopAsync(animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            // A page not in the stack is ignored here, while Rg.Plugins.Popup throws.
            if (popupStack.Remove(page))
                page.SendDisappearing();
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);
        public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
    }
}
