/*
 * SearchQueryResult takes its default from these: the first one whose AvailableToAddQuantity is
 * above zero, with the quantity to add capped by that amount.
 */
namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Query
{
    // A sales line a search result can go to.
    public class SalesInfo
    {
        public string SalesOrderNo { get; set; }
        public int SalesOrderLineNo { get; set; }
        public string ShipToCode { get; set; }
        public decimal AvailableToAddQuantity { get; set; }
        public bool SelectedOnAnotherSearchQueryResult { get; set; }

        public string ButtonText => SalesOrderNo + " - " + SalesOrderLineNo;
    }
}
