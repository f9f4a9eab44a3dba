// Stand-in for Plugin.Permissions: the permission names the app asks for.
namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Storage }
}
