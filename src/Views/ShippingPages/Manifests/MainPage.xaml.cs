/*
 * The top-level shipping page has three tabs: the nested open-manifests tabbed page, logistics
 * manifests and pickup manifests. Each tab is created once in the constructor and kept in a field.
 * A CurrentPageChanged handler sets the page title to a localized string for whichever tab is
 * current.
 */
using System;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        private readonly MainOpenManifestsPage MainOpenManifestsPage;
        private readonly LogisticsManifestsPage LogisticsManifestsPage;
        private readonly PickupManifestsPage PickupManifestsPage;
        public MainPage()
        {
            InitializeComponent();

            MainOpenManifestsPage = new MainOpenManifestsPage();
            LogisticsManifestsPage = new LogisticsManifestsPage();
            PickupManifestsPage = new PickupManifestsPage();
            Children.Add(MainOpenManifestsPage);
            Children.Add(LogisticsManifestsPage);
            Children.Add(PickupManifestsPage);

            CurrentPageChanged += MainPage_CurrentPageChanged;
            Appearing += MainPage_Appearing;

            // This matches the first tab added, which is current on arrival; later switches go
            // through CurrentPageChanged.
            Title = lrm.GetValue("ShippingMenuItemTitle");
        }

        private async void MainPage_Appearing(object sender, EventArgs e)
        {
        }

        private async void MainPage_CurrentPageChanged(object sender, EventArgs e)
        {
            // This compares references against the stored tab instances. A current page that is
            // none of the three leaves the title as it was.
            if (CurrentPage == MainOpenManifestsPage)
            {
                Title = lrm.GetValue("ShippingMenuItemTitle");
            }
            else if (CurrentPage == LogisticsManifestsPage)
            {
                Title = lrm.GetValue("AwaitingLogistics");
            }
            else if (CurrentPage == PickupManifestsPage)
            {
                Title = lrm.GetValue("PendingPickup");
            }
        }
    }
}
