using Android.App;
using Common.CoreDroid;
using Common.CoreStandard;
using Xamarin.Forms;

namespace Core.Tests
{
    /// <summary>The head the core's tests launch: the core's application with nothing of an app's own.</summary>
    [Activity(MainLauncher = true)]
    public class TestActivity : MainActivityBase
    {
        public override ApplicationBase CreateApplication() => new TestApp();

        /// <summary>A phone running the test head.</summary>
        public static Phone Start()
        {
            var phone = new Phone();
            phone.Launch(typeof(TestActivity).Assembly);
            return phone;
        }
    }

    public class TestApp : ApplicationBase
    {
        public override string AppId => "TEST";

        public override void GotoMainPage() => MainPage = new ContentPage { Title = "Main" };
    }
}
