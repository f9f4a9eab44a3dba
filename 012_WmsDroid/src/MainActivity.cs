/*
 * WMS head's launcher activity; MainActivityBase does everything except create WmsStandard.App.
 */
using Android.App;

namespace WmsStandard.Droid
{
	[Activity(Label = "@string/app_name", MainLauncher = true)]
	public class MainActivity : Common.CoreDroid.MainActivityBase
	{
		public override Common.CoreStandard.ApplicationBase CreateApplication()
		{
			return new WmsStandard.App();
		}
	}
}
