namespace DorraTra.Models.Data.API.Language
{
    // A class, not a namespace: SettingsPage names it as SetLanguage.Request under "using DorraTra.Models.Data.API.Language".
    public static class SetLanguage
    {
        // Saves the user's language ("EN" or "RO"): {base}/Data/API/Language/SetLanguage
        public class Request : ApiRequest<bool>
        {
            public string Username { get; set; }
            public string Language { get; set; }

            public Request(string username, string language)
            {
                Username = username;
                Language = language;
            }
        }
    }
}
