/*
 * One location and bin pair, used in an exclusion list.
 */
namespace DorraTra.Models.Data.API.WELVAVEX.Endpoints.OtherLots.GetNeedMoved
{
    public class LocationBin
    {
        public string Location { get; set; }
        public string Bin { get; set; }
    }
}
