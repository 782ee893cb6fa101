using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenManifestsPage : ContentPage
    {
        public OpenManifestsPage()
        {
            InitializeComponent();
        }
        private void RefreshToolbarItem_Clicked(object sender, EventArgs e)
        {
            (BindingContext as OpenManifestsViewModel)?.RefreshDataCommand?.Execute(null);
        }
    }
}
