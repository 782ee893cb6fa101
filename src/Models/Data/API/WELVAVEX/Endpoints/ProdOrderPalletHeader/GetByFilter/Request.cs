/*
 * Sends one document number. The response is typed as a list of Prod_Order_Pallet_Header, so
 * callers get a collection, not a single record.
 */
using System.Collections.Generic;
using DorraTra.Models.Data.API.WELVAVEX.Tables;

namespace DorraTra.Models.Data.API.WELVAVEX.Endpoints.ProdOrderPalletHeader.GetByFilter
{
    // The production lot with the document number.
    public class Request : ApiRequest<List<Prod_Order_Pallet_Header>>
    {
        public string DocumentNo { get; set; }

        public Request(string documentNo)
        {
            DocumentNo = documentNo;
        }
    }
}
