namespace SELLELIN.valreNo.EditModel.Security
{
    /// <summary>
    /// Answers whether a user holds a permission; handed to every command's CheckPermissions.
    /// </summary>
    public interface ISecurityProvider
    {
        /// <summary>
        /// Returns true when the user holds the named permission.
        /// </summary>
        bool CheckPermission(string username, string permission);
    }

    /// <summary>
    /// Whether a permission is added to or removed from a user or a role.
    /// </summary>
    public enum PermissionOwner
    {
        User = 0,
        Role
    }
}
