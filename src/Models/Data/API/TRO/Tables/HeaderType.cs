using System.Text.Json.Serialization;

namespace DorraTra.Models.Data.API.TRO.Tables
{
    // A shipment pallet header is a pallet or a box.
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum HeaderType
    {
        Pallet,
        Box
    }
}
