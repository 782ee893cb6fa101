/*
 * Builds the app's tabbed root with five tabs. Each tab is a NavigationPage that wraps one section
 * page, so that section can push its own pages. Tab titles are looked up by key in the current
 * localization resources, and the tabs appear in the order they are added.
 */
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;

        public MainPage()
        {
            InitializeComponent();

            Children.Add(new NavigationPage(new WarehousePage()) { Title = lrm.GetValue("WarehouseMenuItemTitle") });
            Children.Add(new NavigationPage(new ShippingPage()) { Title = lrm.GetValue("ShippingMenuItemTitle") });
            Children.Add(new NavigationPage(new InventoryPage()) { Title = lrm.GetValue("InventoryMenuItemTitle") });
            Children.Add(new NavigationPage(new SettingsPage()) { Title = lrm.GetValue("SettingsMenuItemTitle") });
            Children.Add(new NavigationPage(new AboutPage()) { Title = lrm.GetValue("AboutMenuItemTitle") });
        }
    }
}
