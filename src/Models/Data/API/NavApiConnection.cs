namespace DorraTra.Models.Data.API
{
    // The Navision API's base address for one database.
    public class NavApiConnection
    {
        public string BaseUrl { get; set; }

        public static NavApiConnection Live() => new NavApiConnection { BaseUrl = ApiConnection.Root + "/live" };
        public static NavApiConnection Test() => new NavApiConnection { BaseUrl = ApiConnection.Root + "/test" };
    }
}
