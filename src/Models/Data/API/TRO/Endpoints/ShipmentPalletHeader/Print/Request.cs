/*
 * Posts the pallet header, the user and the printer name together to ShipmentPalletHeader/Print on
 * the main API. The bool result only tells whether the server answered 200 OK.
 */
using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.Print
{
    // Prints a pallet's or box's manifest on a printer.
    public class Request : ApiRequest<bool>
    {
        public Shipment_Pallet_Header Header { get; set; }
        public string Username { get; set; }
        public string PrinterName { get; set; }

        public Request(Shipment_Pallet_Header header, string username, string printerName)
        {
            Header = header;
            Username = username;
            PrinterName = printerName;
        }
    }
}
