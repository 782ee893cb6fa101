/*
 * Posts a production BOM number to the Navision connection at
 * Data/API/Navision/Endpoints/AlmeviaRomania/Items/BomComponents.
 */
using System.Collections.Generic;

namespace DorraTra.Models.Data.API.Navision.Endpoints.AlmeviaRomania.Items.BomComponents
{
    // The lines of a production BOM.
    public class Request : ApiRequest<List<Tables.AlmeviaRomania.Production_BOM_Line>>
    {
        public string ProductionBomNo { get; set; }

        public Request(string productionBomNo)
        {
            ProductionBomNo = productionBomNo;
        }
    }
}
