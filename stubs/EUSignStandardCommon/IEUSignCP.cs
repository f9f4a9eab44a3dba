// Stand-in for the Android binding of the signature library: there are no native libraries to preload on .NET.
namespace Common.EUSignDroid
{
    public class IEUSignCP
    {
        public static void PreLoadLibraries(string[] libNames) { }
    }
}
