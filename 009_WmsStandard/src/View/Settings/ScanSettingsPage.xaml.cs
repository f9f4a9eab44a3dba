namespace WmsStandard.View.Settings
{
    public partial class ScanSettingsPage : ScanSettingsPageXaml
    {
    }
}
