/*
 * Asks the Image API to delete a user's file by name; the bool answer is true only when the server
 * replies 200 OK.
 */
namespace DorraTra.Models.Data.API.Image.Delete
{
    public class Request : ApiRequest<bool>
    {
        public string Username { get; set; }
        public string FileName { get; set; }

        public Request(string username, string fileName)
        {
            Username = username;
            FileName = fileName;
        }
    }
}
