/*
 * Carries a lot's document number and lot type. The response is a list of LotLine, and
 * LotLine.GetLotLinesAsync is what builds and sends this request.
 */
using System.Collections.Generic;
using DorraTra.Models.Data.API.WELVAVEX.StoredProcedures;

namespace DorraTra.Models.Data.API.WELVAVEX.Endpoints.Lots.GetLotLines
{
    // The lines of a lot (LotType "PROD" or "PACK").
    public class Request : ApiRequest<List<LotLine>>
    {
        public string DocumentNo { get; set; }
        public string LotType { get; set; }

        public Request(string documentNo, string lotType)
        {
            DocumentNo = documentNo;
            LotType = lotType;
        }
    }
}
