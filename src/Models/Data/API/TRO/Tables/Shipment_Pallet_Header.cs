/*
 * Holds one pallet or box of a manifest: its kind, pallet type, status with who set it and when,
 * its creator, its dimensions and its gross and net weights. The full constructor links it to a
 * manifest by ManifestID and starts it Open. It gives the creator and the status the same user and
 * the same local time.
 */
using System;

namespace DorraTra.Models.Data.API.TRO.Tables
{
    // A pallet or box of a manifest.
    public class Shipment_Pallet_Header
    {
        public string DocumentNo { get; set; }
        public string ManifestID { get; set; }
        public string Company { get; set; }
        public HeaderType HeaderType { get; set; }
        /// <summary>
        /// The constructor does not set this, so a new header has PalletType.None, the enum's first
        /// member, not NotSelected.
        /// </summary>
        public PalletType PalletType { get; set; }
        public PalletStatus PalletStatus { get; set; }
        public string PalletStatusUsername { get; set; }
        public DateTime PalletStatusDateTime { get; set; }
        public string CreatedUsername { get; set; }
        public DateTime CreatedDateTime { get; set; }
        /// <summary>
        /// Sizes, weights and Company stay at zero or null until the caller fills them.
        /// </summary>
        public decimal Length { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public decimal GrossWeight { get; set; }
        public decimal NetWeight { get; set; }
        public bool IsSelected { get; set; }

        public Shipment_Pallet_Header()
        {
        }

        // A new open pallet or box (its DocumentNo comes from the server).
        public Shipment_Pallet_Header(string username, string manifestID, HeaderType headerType)
        {
            ManifestID = manifestID;
            HeaderType = headerType;
            PalletStatus = PalletStatus.Open;
            PalletStatusUsername = username;
            CreatedUsername = username;
            CreatedDateTime = DateTime.Now;
            PalletStatusDateTime = CreatedDateTime;
        }
    }
}
