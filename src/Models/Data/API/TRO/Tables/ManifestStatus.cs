using System.Text.Json.Serialization;

namespace DorraTra.Models.Data.API.TRO.Tables
{
    // Open and Rejected manifests can be changed; Logistics and Pickup wait on other systems; Closed is picked up.
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ManifestStatus
    {
        Open,
        Rejected,
        Logistics,
        Pickup,
        Closed
    }
}
