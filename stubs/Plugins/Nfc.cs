// Stand-in for Plugin.NFC: tag reading; the tags come from the device stand-in through ReadTag.
namespace Plugin.NFC
{
    public interface ITagInfo
    {
        string SerialNumber { get; }
    }

    public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);

    public static class CrossNFC
    {
        public static NFCImplementation Current { get; } = new NFCImplementation();
    }

    public class NFCImplementation
    {
        public bool IsAvailable => true;
        public bool IsEnabled => true;
        public bool IsListening { get; private set; }

        public event NdefMessageReceivedEventHandler OnMessageReceived;

        public void StartListening() => IsListening = true;

        // Called by the device stand-in: a tag with this serial number is held to the phone.
        // Returns false when the app is not listening (the tag goes unnoticed).
        public bool ReadTag(string serialNumber)
        {
            if (!IsListening)
                return false;
            OnMessageReceived?.Invoke(new TagInfo { SerialNumber = serialNumber });
            return true;
        }

        class TagInfo : ITagInfo
        {
            public string SerialNumber { get; set; }
        }
    }
}
