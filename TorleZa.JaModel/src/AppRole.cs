/*
 * Holds a numeric role identifier paired with its role name.
 */
namespace TorleZa.JaModel
{
    public class AppRole
    {
        public int RoleId { get; set; }
        public string RoleName { get; set; }
    }
}
