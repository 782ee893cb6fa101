/*
 * Sends a document number together with a whole Prod_Order_Pallet_Header, and the response is a
 * bool. The number is passed separately from Header.DocumentNo.
 */
using DorraTra.Models.Data.API.WELVAVEX.Tables;

namespace DorraTra.Models.Data.API.WELVAVEX.Endpoints.ProdOrderPalletHeader.Update
{
    // Saves a production lot's location, bin and last move.
    public class Request : ApiRequest<bool>
    {
        public string DocumentNo { get; set; }
        public Prod_Order_Pallet_Header Header { get; set; }

        public Request(string documentNo, Prod_Order_Pallet_Header header)
        {
            DocumentNo = documentNo;
            Header = header;
        }
    }
}
