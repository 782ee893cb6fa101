using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorraTra.Models.Authenticate;
using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.ViewModels.ShippingPages.Manifests;

namespace DorraTra.Views.ShippingPages.Manifests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenManifestsPage : ContentPage
    {
        #region Private Variables
        /// <summary>
        /// View Model
        /// </summary>
        readonly OpenManifestsViewModel vm;

        /// <summary>
        /// If the screen has shown once
        /// </summary>
        bool firstShow = true;

        /// <summary>
        /// Login response object
        /// </summary>
        readonly Response loginResponse = (Response)Application.Current.Properties["loginResponse"];

        /// <summary>
        /// An instance of the localization resource manager
        /// </summary>
        readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        #endregion

        #region General Events And Methods

        /// <summary>
        /// Main method
        /// </summary>
        public OpenManifestsPage()
        {
            InitializeComponent();
            // Set after InitializeComponent, because manifestsList exists only once the XAML is
            // loaded.
            manifestsList.ItemTemplate = new DataTemplate(CreateManifestCell);

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            // Create view model
            vm = new OpenManifestsViewModel();
            BindingContext = vm;

            // Events
            Appearing += OpenManifestsPage_Appearing;
            Disappearing += OpenManifestsPage_Disappearing;
        }

        /// <summary>
        /// Set the manifests
        /// </summary>
        /// <param name="headers">Manifest header list</param>
        public void SetManifests(List<Shipment_Manifest_Header> headers)
        {
            vm.Manifests = headers;
        }

        /// <summary>
        /// Select a manifest
        /// </summary>
        /// <param name="header">Manifest to select</param>
        public void SelectManifest(Shipment_Manifest_Header header)
        {
            // Opens the pallets page just as a tap on the manifest would. The navigation is not
            // awaited by the caller.
            Vm_ItemSelected(header);
        }

        /// <summary>
        /// Fires when the screen disappears
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        void OpenManifestsPage_Disappearing(object sender, EventArgs e)
        {
            vm.ItemSelected -= Vm_ItemSelected;
            vm.EditItem -= Vm_EditItem;
        }

        /// <summary>
        /// Fires when the screen appears
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        async void OpenManifestsPage_Appearing(object sender, EventArgs e)
        {
            // Appearing subscribes and Disappearing unsubscribes, so the handlers are attached
            // once per visit. Without this pairing, each return from a pushed page would add
            // another subscription and one tap would open several pages.
            vm.ItemSelected += Vm_ItemSelected;
            vm.EditItem += Vm_EditItem;

            if (firstShow)
            {
                firstShow = false;
            }

            // The list reloads on every appearance, so edits or new manifests made on pushed pages
            // show up on return. The company comes from the login response read when the page was
            // built.
            await RefreshData(loginResponse.Company);
        }

        /// <summary>
        /// Edit item
        /// </summary>
        /// <param name="h">Manifest header</param>
        async void Vm_EditItem(Shipment_Manifest_Header h)
        {
            firstShow = true;
            EditManifestPage editPage = new EditManifestPage(h);
            await Navigation.PushAsync(editPage);
        }

        #endregion

        #region Async Methods

        /// <summary>
        /// Refreshes the screen data
        /// </summary>
        /// <returns>A task</returns>
        async System.Threading.Tasks.Task RefreshData(string company)
        {
            try
            {
                vm.IsBusy = true;

                await vm.LoadManifestsAsync(company);
            }
            catch (Exception)
            {
                // A failed load leaves the page by popping it after the alert.
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("CouldNotLoadManifests"), lrm.GetValue("Ok"));
                await Navigation.PopAsync();
            }
            finally 
            {
                // Runs on success and failure, so the busy indicator never stays on.
                vm.IsBusy = false;
            }
        }

        /// <summary>
        /// Refresh clicked
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
        {
            await RefreshData(loginResponse.Company);
        }
        
        /// <summary>
        /// Item selected, opens the pallets of the manifest
        /// </summary>
        /// <param name="manifest">The currently selected item</param>
        async void Vm_ItemSelected(Shipment_Manifest_Header manifest)
        {
            // Clears the selection before navigating, so the list does not come back with the
            // manifest still selected.
            vm.SelectedManifest = null;
            PalletsPage PalletsPage = new PalletsPage(manifest, null);
            firstShow = true;

            await Navigation.PushAsync(PalletsPage);
        }

        /// <summary>
        /// Add clicked
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        private async void AddToolbarItem_Clicked(object sender, EventArgs e)
        {
            List<string> customers = new List<string>();

            if (vm.Manifests != null && vm.Manifests.Any())
            {
                // Each customer is listed once, e.g. manifests for A, B and A give [A, B]. With no
                // manifests loaded, the new page gets an empty list.
                customers = vm.Manifests.Select(p => p.CustomerNo).Distinct().ToList();
            }

            NewManifestPage newManifestPage = new NewManifestPage(customers);
            firstShow = true;

            await Navigation.PushAsync(newManifestPage);
        }
        #endregion
    }
}
