/*
 * Holds the fields for creating a manifest: a customer list from the customers-with-sales-orders
 * request, the chosen customer, a note, and an ID fetched for a user name. The two loaders are
 * independent of each other. Each fills its property only after its own request completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania;

namespace DorraTra.ViewModels.ShippingPages.Manifests
{
    public class NewManifestViewModel : BaseViewModel
    {
        private string manifestId;
        private List<Customer> customers;
        private Customer selectedCustomer;
        private string manifestNote;

        public string ManifestId
        {
            get => manifestId;
            set => SetProperty(ref manifestId, value);
        }

        public List<Customer> Customers
        {
            get => customers;
            set => SetProperty(ref customers, value);
        }

        public Customer SelectedCustomer
        {
            get => selectedCustomer;
            set => SetProperty(ref selectedCustomer, value);
        }
        public string ManifestNote
        {
            get => manifestNote;
            set => SetProperty(ref manifestNote, value);
        }

        public async Task LoadCustomerList()
        {
            var response = await new Models.Data.API.Navision.Endpoints.AlmeviaRomania.Customer.WithSalesOrders.Request().GetResponseAsync();
            // Sorting by Name puts the customer picker in alphabetical order. A null response
            // would throw at OrderBy.
            Customers = response.OrderBy(c => c.Name).ToList();
        }

        public async Task GetNextID(string userName)
        {
            // The fetched ID replaces any earlier value of ManifestId.
            ManifestId = await new Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.GetNextID.Request(userName).GetResponseAsync();
        }
    }
}
