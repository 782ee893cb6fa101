namespace DorraTra.Models.Data.API.Image.Post
{
    // Uploads an image (JSON: base64) under a file name.
    public class Request : ApiRequest<bool>
    {
        public string Username { get; set; }
        public string FileName { get; set; }
        public byte[] Image { get; set; }

        public Request(string username, string fileName, byte[] image)
        {
            Username = username;
            FileName = fileName;
            Image = image;
        }
    }
}
