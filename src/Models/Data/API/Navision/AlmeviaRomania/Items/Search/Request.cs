/*
 * Search text is posted to the Navision connection at
 * Data/API/Navision/AlmeviaRomania/Items/Search, and the answer is read as a list of items.
 */
using System.Collections.Generic;
using DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania;

namespace DorraTra.Models.Data.API.Navision.AlmeviaRomania.Items.Search
{
    // Items by number (or part of number/description).
    public class Request : ApiRequest<List<Item>>
    {
        public string SearchText { get; set; }

        public Request(string searchText)
        {
            SearchText = searchText;
        }
    }
}
