using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Common.CoreStandard.Helpers
{
    public static class PermissionsHelper
    {
        /// <summary>
        /// Whether the app may use what the permission guards. The device asks nobody: storage is
        /// granted when the app's data folder can be written.
        /// </summary>
        public static Task<bool> CheckAndSetPermission(Permission permission)
        {
            try
            {
                var probe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), ".permission");
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return Task.FromResult(true);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return Task.FromResult(false);
            }
        }
    }
}
