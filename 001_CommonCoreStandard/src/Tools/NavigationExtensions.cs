using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.CoreStandard.Tools
{
    /// <summary>
    /// Navigation that ignores a call while another one runs (a double tap) and a push of the page
    /// already on top. While navigation is locked, pushes are ignored too; pops still run.
    /// </summary>
    public static class NavigationExtensions
    {
        private static bool _isNavigating;
        private static bool _isLocked;
        private static int _lockCount;

        /// <summary>
        /// The page as the root of a new navigation page; a colored bar takes the app's main color.
        /// </summary>
        public static NavigationPage WithinNavigationPage(this Page page, bool colored = true)
        {
            var navigationPage = new NavigationPage(page);
            if (colored && ApplicationBase.Current != null)
            {
                navigationPage.BarBackgroundColor = ApplicationBase.Current.MainAppColor;
                navigationPage.BarTextColor = Color.White;
            }

            return navigationPage;
        }

        public static void LockNavigation(this INavigation navigation)
        {
            _lockCount++;
            _isLocked = true;
        }

        /// <summary>
        /// Unlocks after delay milliseconds, unless navigation was locked again meanwhile.
        /// </summary>
        public static async Task UnLockNavigation(this INavigation navigation, int delay = 0)
        {
            var lockCount = _lockCount;
            if (delay > 0)
            {
                await Task.Delay(delay);
            }

            if (lockCount == _lockCount)
            {
                _isLocked = false;
            }
        }

        public static Task SmartPush(this INavigation navigation, Page page, bool animated = true)
        {
            return _isLocked || navigation.NavigationStack.LastOrDefault() == page ? Task.CompletedTask : run(() => navigation.PushAsync(page, animated));
        }

        public static Task SmartPushModal(this INavigation navigation, Page page, bool animated = true)
        {
            return _isLocked || navigation.ModalStack.LastOrDefault() == page ? Task.CompletedTask : run(() => navigation.PushModalAsync(page, animated));
        }

        public static Task SmartPop(this INavigation navigation, bool animated = true)
        {
            return navigation.NavigationStack.Count < 2 ? Task.CompletedTask : run(() => navigation.PopAsync(animated));
        }

        public static Task SmartPopToRoot(this INavigation navigation, bool animated = true)
        {
            return navigation.NavigationStack.Count < 2 ? Task.CompletedTask : run(() => navigation.PopToRootAsync(animated));
        }

        private static async Task run(Func<Task> navigate)
        {
            if (_isNavigating)
            {
                return;
            }

            _isNavigating = true;
            try
            {
                await navigate();
            }
            finally
            {
                _isNavigating = false;
            }
        }
    }
}
