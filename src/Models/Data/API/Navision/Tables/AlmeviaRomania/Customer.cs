/*
 * Navision customer; DisplayName joins number and name with " - " for display.
 */
namespace DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania
{
    public class Customer
    {
        public string No_ { get; set; }
        public string Name { get; set; }

        public string DisplayName => No_ + " - " + Name;
    }
}
