namespace DorraTra.Models.Data.API.Nfc.SetNfc
{
    // Links an NFC badge to a user, so that NFC login finds them.
    public class Request : ApiRequest<bool>
    {
        public string Username { get; set; }
        public string SerialNumber { get; set; }

        public Request(string username, string serialNumber)
        {
            Username = username;
            SerialNumber = serialNumber;
        }
    }
}
