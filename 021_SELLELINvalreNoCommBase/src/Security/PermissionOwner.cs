/*
 * Two permission owner kinds: User is 0, Role is 1.
 */
namespace SELLELIN.valreNo.CommBase.Security
{
    public enum PermissionOwner
    {
        User = 0,
        Role
    }
}
