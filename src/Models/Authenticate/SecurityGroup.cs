/*
 * A security group of the user, carried by name only.
 */
namespace DorraTra.Models.Authenticate
{
    public class SecurityGroup
    {
        public string Name { get; set; }
    }
}
