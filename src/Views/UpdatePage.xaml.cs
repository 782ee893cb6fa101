/*
 * Downloads the app's update package every time the page appears. The URL is the stored API
 * connection's base URL followed by /Files/DorraTra.apk, and the view model does the download.
 */
using System;
using DorraTra.Models.Data.API;
using DorraTra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatePage : ContentPage
    {
        private readonly UpdateViewModel vm = new UpdateViewModel();

        public UpdatePage()
        {
            InitializeComponent();

            BindingContext = vm;
            Appearing += UpdatePage_Appearing;
        }

        private async void UpdatePage_Appearing(object sender, EventArgs e)
        {
            // The apiConnection entry must be present and of type ApiConnection: a missing key
            // throws, and a value of another type becomes null and fails on BaseUrl.
            var apiConnection = Application.Current.Properties["apiConnection"] as ApiConnection;
            await vm.DownloadUpdate(apiConnection.BaseUrl + "/Files/DorraTra.apk");
        }
    }
}
