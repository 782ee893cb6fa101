/*
 * Answer shape for manifest status: each document number paired with its packing header, whose
 * pickup date may be null.
 */
using System;

namespace DorraTra.Models.Data.API.Navision.Endpoints.AlmeviaRomania.ShippingManifest.Status
{
    public class ShippingManifestStatus
    {
        public string DocumentNo { get; set; }
        public PackingHeader PackingHeader { get; set; }
    }

    public class PackingHeader
    {
        public string Carrier { get; set; }
        public string CarrierRef { get; set; }
        public DateTime? PickupDate { get; set; }
    }
}
