/*
 * Shape of one user in the authentication answer: whether they are logged in, their language and
 * company, plus their location codes and security groups.
 */
using System.Collections.Generic;

namespace DorraTra.Models.Authenticate
{
    // The logged-in user, kept in Application.Current.Properties["loginResponse"].
    public class Response
    {
        public string Username { get; set; }
        public bool LoggedIn { get; set; }
        public string Language { get; set; }
        public string Company { get; set; }
        public List<string> LocationCodes { get; set; }
        public List<SecurityGroup> SecurityGroups { get; set; }
    }
}
