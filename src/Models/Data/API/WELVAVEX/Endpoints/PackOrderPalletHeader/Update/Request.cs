/*
 * Sends a document number together with a whole Pack_Order_Pallet_Header, and the response is a
 * bool. The number is passed separately from Header.DocumentNo.
 */
using DorraTra.Models.Data.API.WELVAVEX.Tables;

namespace DorraTra.Models.Data.API.WELVAVEX.Endpoints.PackOrderPalletHeader.Update
{
    // Saves a packing lot's location, bin and last move.
    public class Request : ApiRequest<bool>
    {
        public string DocumentNo { get; set; }
        public Pack_Order_Pallet_Header Header { get; set; }

        public Request(string documentNo, Pack_Order_Pallet_Header header)
        {
            DocumentNo = documentNo;
            Header = header;
        }
    }
}
