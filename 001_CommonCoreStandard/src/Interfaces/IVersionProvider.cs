/*
 * Platform source of the app's version name and assembly code.
 */
namespace Common.CoreStandard.Interfaces
{
    public interface IVersionProvider
    {
        string VersionName { get; }
        string AssemblyCode { get; }
    }
}
