using System;

namespace DorraTra.Models.Data.API
{
    // The API servers' base address for one database (everything but Navision).
    public class ApiConnection
    {
        public string BaseUrl { get; set; }

        public static ApiConnection Live() => new ApiConnection { BaseUrl = Root + "/live" };
        public static ApiConnection Test() => new ApiConnection { BaseUrl = Root + "/test" };

        // DORRATRA_API names the servers, e.g. http://127.0.0.1:5080.
        internal static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("DORRATRA_API");
                return (string.IsNullOrEmpty(root) ? "http://127.0.0.1:5080" : root).TrimEnd('/');
            }
        }
    }
}
