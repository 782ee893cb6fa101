/*
 * Posts the scanned badge serial number as JSON, and reads the answer as a container of users,
 * which is null when the reply is unsuccessful or empty.
 */
using DorraTra.Models.Data.API;

namespace DorraTra.Models.Authenticate
{
    // NFC badge login: {base}/Authenticate/Nfc
    public class NfcRequest : ApiRequest<ResponseContainer>
    {
        public string SerialNumber { get; set; }

        public NfcRequest(string serialNumber)
        {
            SerialNumber = serialNumber;
        }
    }
}
