/*
 * A pallet line of a lot with its cartridge count. The static GetLotLinesAsync builds a
 * GetLotLines request from the document number and lot type, awaits it and returns the list as
 * received.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorraTra.Models.Data.API.WELVAVEX.StoredProcedures
{
    // A line of a lot (pallet).
    public class LotLine
    {
        public string PalletID { get; set; }
        public string LotType { get; set; }
        public string ItemNo { get; set; }
        public string ProdOrder { get; set; }
        public int Cartridges { get; set; }

        public static async Task<List<LotLine>> GetLotLinesAsync(string documentNo, string lotType)
        {
            return await new Endpoints.Lots.GetLotLines.Request(documentNo, lotType).GetResponseAsync();
        }
    }
}
