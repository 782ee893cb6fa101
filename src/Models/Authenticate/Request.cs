/*
 * Posts the username and password as a JSON body to the Authenticate route, which ApiRequest
 * derives from this class name, and reads the answer as a ResponseContainer.
 */
using DorraTra.Models.Data.API;

namespace DorraTra.Models.Authenticate
{
    // Password login: {base}/Authenticate
    public class Request : ApiRequest<ResponseContainer>
    {
        public string Username { get; set; }
        public string Password { get; set; }

        public Request(string username, string password)
        {
            Username = username;
            Password = password;
        }
    }
}
