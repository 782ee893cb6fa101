/*
 * Holds one shipment manifest: its customer and ship-to, a note, who created it and when, its
 * status with who set it and when, the carrier details and an optional pickup date. The
 * parameterless constructor leaves every field at its default. The other constructor starts a
 * manifest in Open status and stamps creation and status with the same user and the same moment.
 */
using System;

namespace DorraTra.Models.Data.API.TRO.Tables
{
    // A shipment manifest: the pallets and boxes going to one customer's ship-to.
    public class Shipment_Manifest_Header
    {
        public string DocumentNo { get; set; }
        /// <summary>
        /// Neither constructor sets Company, so a new manifest keeps null here until it is
        /// assigned.
        /// </summary>
        public string Company { get; set; }
        public string CustomerNo { get; set; }
        public string CustomerName { get; set; }
        public string ShipToCode { get; set; }
        public string ShipToAddress { get; set; }
        public string ManifestNote { get; set; }
        public string CreatedUsername { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public ManifestStatus ManifestStatus { get; set; }
        public string ManifestStatusUsername { get; set; }
        public DateTime ManifestStatusDateTime { get; set; }
        public string Carrier { get; set; }
        public string CarrierRef { get; set; }
        /// <summary>
        /// Nullable, so a manifest with no pickup date holds null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? PickupDate { get; set; }
        public bool IsSelected { get; set; }

        public Shipment_Manifest_Header()
        {
        }

        // A new open manifest.
        public Shipment_Manifest_Header(string username, string documentNo, string customerNo, string customerName, string manifestNote, string shipToCode = "", string shipToAddress = "")
        {
            DocumentNo = documentNo;
            CustomerNo = customerNo;
            CustomerName = customerName;
            ManifestNote = manifestNote;
            // Ship-to code and address default to empty strings, not null, when the caller leaves
            // them out.
            ShipToCode = shipToCode;
            ShipToAddress = shipToAddress;
            CreatedUsername = username;
            // This is local device time, not UTC.
            CreatedDateTime = DateTime.Now;
            ManifestStatus = ManifestStatus.Open;
            ManifestStatusUsername = username;
            // Copied from CreatedDateTime instead of reading the clock again, so the two stamps
            // are exactly equal.
            ManifestStatusDateTime = CreatedDateTime;
        }
    }
}
