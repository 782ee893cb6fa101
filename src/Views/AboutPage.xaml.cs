using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Essentials;
using DorraTra.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Version.Plugin;

namespace DorraTra.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [DesignTimeVisible(true)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            // Must run first: it creates the XAML-named elements, so SpanVersion is null before
            // this call.
            InitializeComponent();
            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";
            // Shows the app version string reported at runtime.
            SpanVersion.Text = CrossVersion.Current.Version;
        }
    }
}
