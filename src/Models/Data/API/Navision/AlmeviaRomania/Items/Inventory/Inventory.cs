/*
 * Answer shape for an item's inventory request: the item number with one quantity for each
 * location.
 */
using System.Collections.Generic;

namespace DorraTra.Models.Data.API.Navision.AlmeviaRomania.Items.Inventory
{
    public class Inventory
    {
        public string ItemNo { get; set; }
        public List<QtyLocation> QtyLocations { get; set; }
    }

    public class QtyLocation
    {
        public string Location { get; set; }
        public decimal Quantity { get; set; }
    }
}
