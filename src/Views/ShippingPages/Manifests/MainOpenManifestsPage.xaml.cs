/*
 * A two-tab page where an overview tab can send the user to a manifests tab. When the overview
 * raises NavigateToManifest with one header and a header list, the handler loads the list into the
 * manifests tab, selects that header and then switches to that tab. The title comes from the
 * localization resource manager.
 */
using System;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Views.ShippingPages.Manifests
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainOpenManifestsPage : TabbedPage
    {
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        private readonly OpenManifestsPage OpenManifestsPage;
        private readonly OverviewPage OverviewPage;

        public MainOpenManifestsPage()
        {
            InitializeComponent();
            OpenManifestsPage = new OpenManifestsPage();
            OverviewPage = new OverviewPage();
            OverviewPage.NavigateToManifest += OverviewPage_NavigateToManifest;
            // Tabs show in the order they are added, so the overview is first and the manifests
            // list second.
            Children.Add(OverviewPage);
            Children.Add(OpenManifestsPage);
            Appearing += MainOpenManifestsPage_Appearing;
            Title = lrm.GetValue("ShippingMenuItemTitle");
        }

        private void OverviewPage_NavigateToManifest(Shipment_Manifest_Header h, System.Collections.Generic.List<Shipment_Manifest_Header> headers)
        {
            // The list is handed over and the header selected before the tab switch, so the
            // manifests tab is filled before it becomes visible.
            OpenManifestsPage.SetManifests(headers);
            OpenManifestsPage.SelectManifest(h);
            SelectedItem = OpenManifestsPage;
        }

        private async void MainOpenManifestsPage_Appearing(object sender, EventArgs e)
        {
        }
    }
}
