/*
 * Shows lots that need moving as three tabs of one list page type, each built with a different
 * MoveLotType, and hooks the page's appearing and tab-change events.
 */
using System;
using DorraTra.Models;
using DorraTra.ViewModels.WarehousePages.Lots;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.WarehousePages.Lots
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        /// <summary>
        /// Each field holds one tab page, so the tab stays reachable after it has been added to
        /// Children.
        /// </summary>
        private readonly BinContentsListPage ProductionLotsNeedMovedListPage;
        private readonly BinContentsListPage PackingLotsNeedMovedListPage;
        private readonly BinContentsListPage OtherLotsNeedMovedListPage;

        public MainPage()
        {
            InitializeComponent();

            // Only the MoveLotType argument differs between the three tabs.
            ProductionLotsNeedMovedListPage = new BinContentsListPage(MoveLotType.Production);
            PackingLotsNeedMovedListPage = new BinContentsListPage(MoveLotType.Packing);
            OtherLotsNeedMovedListPage = new BinContentsListPage(MoveLotType.Other);

            // The order of adding sets the tab order: Production, then Packing, then Other.
            Children.Add(ProductionLotsNeedMovedListPage);
            Children.Add(PackingLotsNeedMovedListPage);
            Children.Add(OtherLotsNeedMovedListPage);

            CurrentPageChanged += MainPage_CurrentPageChanged;
            Appearing += MainPage_Appearing;
        }

        private async void MainPage_Appearing(object sender, EventArgs e)
        {
        }

        private async void MainPage_CurrentPageChanged(object sender, EventArgs e)
        {
        }
    }
}
