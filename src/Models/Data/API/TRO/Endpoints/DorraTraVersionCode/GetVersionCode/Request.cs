namespace DorraTra.Models.Data.API.TRO.Endpoints.DorraTraVersionCode.GetVersionCode
{
    // The version code (build number) of the newest app: {base}/Data/API/TRO/Endpoints/DorraTraVersionCode/GetVersionCode
    public class Request : ApiRequest<int>
    {
    }
}
