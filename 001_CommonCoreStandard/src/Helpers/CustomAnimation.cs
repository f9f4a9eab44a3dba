/*
 * Animates an element's colour by blending RGBA channels and exposes the animation as an awaitable
 * task that CancelAnimation can stop.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.CoreStandard.Helpers
{
    public static class CustomAnimation
    {
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            // Linear blend per channel: with R going from 0 to 1, t = 0.25 gives R 0.25; the
            // easing shapes t before it reaches here.
            Func<double, Color> transform = (t) =>
                Color.FromRgba(fromColor.R + t * (toColor.R - fromColor.R),
                fromColor.G + t * (toColor.G - fromColor.G),
                fromColor.B + t * (toColor.B - fromColor.B),
                fromColor.A + t * (toColor.A - fromColor.A));

            return ColorAnimation(self, "ColorTo", transform, callback, length, easing);
        }

        public static void CancelAnimation(this VisualElement self)
        {
            self.AbortAnimation("ColorTo");
        }

        static Task<bool> ColorAnimation(VisualElement element, string name, Func<double, Color> transform, Action<Color> callback, uint length, Easing easing)
        {
            easing = easing ?? Easing.Linear;
            var taskCompletionSource = new TaskCompletionSource<bool>();

            // Steps every 16 ms; the task's result is the finished callback's cancelled flag, so
            // it is true when stopped through the shared "ColorTo" name.
            element.Animate(name, transform, callback, 16, length, easing, (v, c) => taskCompletionSource.SetResult(c));

            return taskCompletionSource.Task;
        }
    }
}
