// Stand-in for Xamarin.CommunityToolkit: localization (LocalizationResourceManager, xct:Translate) and toasts/snackbars.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Helpers
{
    // The app's translated texts; setting CurrentCulture raises PropertyChanged so every bound text follows.
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        public static LocalizationResourceManager Current { get; } = new LocalizationResourceManager();

        ResourceManager resourceManager;
        CultureInfo currentCulture = CultureInfo.CurrentUICulture;

        public event PropertyChangedEventHandler PropertyChanged;

        public void Init(ResourceManager resource) => resourceManager = resource;

        public string GetValue(string text) => resourceManager.GetString(text, CurrentCulture);

        public string this[string text] => GetValue(text);

        public CultureInfo CurrentCulture
        {
            get => currentCulture;
            set
            {
                currentCulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    // {xct:Translate Key}: a one-way binding to LocalizationResourceManager.Current[Key].
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; } = string.Empty;

        public BindingBase ProvideValue(IServiceProvider serviceProvider) =>
            new Binding("[" + Text + "]", BindingMode.OneWay, source: LocalizationResourceManager.Current);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    // Toasts and snackbars go to the platform's dialog hook; a snackbar runs the action the user picks.
    public static class VisualElementExtension
    {
        public static async Task DisplayToastAsync(this VisualElement visualElement, ToastOptions toastOptions)
        {
            // Only the message text reaches the dialog hook, and the background colour, corner
            // radius and duration are ignored; the toolkit's toast uses those options to style the
            // toast and decide how long it stays on screen.
            await PlatformHost.RequestAsync(new DialogRequest { Kind = "Toast", Message = toastOptions.MessageOptions?.Message });
        }

        public static async Task<bool> DisplaySnackBarAsync(this VisualElement visualElement, SnackBarOptions snackBarOptions)
        {
            var actions = snackBarOptions.Actions?.ToList() ?? new List<SnackBarActionOptions>();
            // No timeout applies here, so the call waits until the dialog hook answers; the
            // toolkit's snackbar closes itself after Duration and then gives false.
            var answer = await PlatformHost.RequestAsync(new DialogRequest
            {
                Kind = "Snackbar",
                Message = snackBarOptions.MessageOptions?.Message,
                Buttons = actions.Select(a => a.Text).ToList()
            });
            var action = actions.FirstOrDefault(a => a.Text == answer);
            if (action?.Action == null)
                return false;
            await action.Action();
            return true;
        }
    }
}

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    public class MessageOptions
    {
        public string Message { get; set; }
    }

    public class ToastOptions
    {
        public MessageOptions MessageOptions { get; set; }
        public Color BackgroundColor { get; set; }
        public Thickness CornerRadius { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public class SnackBarOptions : ToastOptions
    {
        public IEnumerable<SnackBarActionOptions> Actions { get; set; }
    }

    public class SnackBarActionOptions
    {
        public string Text { get; set; }
        public Color ForegroundColor { get; set; }
        public Func<Task> Action { get; set; }
    }
}
