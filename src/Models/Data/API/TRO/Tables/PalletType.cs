/*
 * Pallet kinds; they are written to and read from JSON by name, not by number.
 */
using System.Text.Json.Serialization;

namespace DorraTra.Models.Data.API.TRO.Tables
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum PalletType
    {
        None,
        NotSelected,
        EURO,
        WoodenBlock,
        AtypicalPallet
    }
}
