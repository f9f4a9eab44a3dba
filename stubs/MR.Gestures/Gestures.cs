// Stand-in for MR.Gestures: layouts whose tap (a TapGestureRecognizer) raises Tapping and Tapped and runs their commands.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MR.Gestures
{
    /// <summary>
    /// Carries no data here, unlike MR.Gestures, whose tap arguments report things such as the
    /// touches and the number of taps.
    /// </summary>
    public class TapEventArgs : EventArgs { }

    static class Gesture
    {
        internal static readonly BindableProperty Tapping = Create("TappingCommand"), Tapped = Create("TappedCommand"),
            LongPressing = Create("LongPressingCommand"), LongPressed = Create("LongPressedCommand");

        static BindableProperty Create(string name) => BindableProperty.Create(name, typeof(ICommand), typeof(Layout));

        internal static void Attach(Layout layout, Func<EventHandler<TapEventArgs>> tapping, Func<EventHandler<TapEventArgs>> tapped)
        {
            var recognizer = new TapGestureRecognizer();
            recognizer.Tapped += (sender, e) =>
            {
                var args = new TapEventArgs();
                tapping()?.Invoke(layout, args);
                Run(layout, Tapping, args);
                tapped()?.Invoke(layout, args);
                Run(layout, Tapped, args);
            };
            layout.GestureRecognizers.Add(recognizer);
        }

        static void Run(BindableObject layout, BindableProperty property, object args)
        {
            if (layout.GetValue(property) is ICommand command && command.CanExecute(args))
                command.Execute(args);
        }
    }

    public class Grid : Xamarin.Forms.Grid
    {
        public static readonly BindableProperty TappingCommandProperty = Gesture.Tapping, TappedCommandProperty = Gesture.Tapped,
            LongPressingCommandProperty = Gesture.LongPressing, LongPressedCommandProperty = Gesture.LongPressed;

        public Grid() => Gesture.Attach(this, () => Tapping, () => Tapped);

        public event EventHandler<TapEventArgs> Tapping, Tapped;

        public ICommand TappingCommand { get => (ICommand)GetValue(TappingCommandProperty); set => SetValue(TappingCommandProperty, value); }
        public ICommand TappedCommand { get => (ICommand)GetValue(TappedCommandProperty); set => SetValue(TappedCommandProperty, value); }
        /// <summary>
        /// The long-press commands are only stored here, since only a tap recognizer is attached,
        /// whereas MR.Gestures runs them on a long press.
        /// </summary>
        public ICommand LongPressingCommand { get => (ICommand)GetValue(LongPressingCommandProperty); set => SetValue(LongPressingCommandProperty, value); }
        public ICommand LongPressedCommand { get => (ICommand)GetValue(LongPressedCommandProperty); set => SetValue(LongPressedCommandProperty, value); }
    }

    public class StackLayout : Xamarin.Forms.StackLayout
    {
        public static readonly BindableProperty TappingCommandProperty = Gesture.Tapping, TappedCommandProperty = Gesture.Tapped,
            LongPressingCommandProperty = Gesture.LongPressing, LongPressedCommandProperty = Gesture.LongPressed;

        public StackLayout() => Gesture.Attach(this, () => Tapping, () => Tapped);

        public event EventHandler<TapEventArgs> Tapping, Tapped;

        public ICommand TappingCommand { get => (ICommand)GetValue(TappingCommandProperty); set => SetValue(TappingCommandProperty, value); }
        public ICommand TappedCommand { get => (ICommand)GetValue(TappedCommandProperty); set => SetValue(TappedCommandProperty, value); }
        public ICommand LongPressingCommand { get => (ICommand)GetValue(LongPressingCommandProperty); set => SetValue(LongPressingCommandProperty, value); }
        public ICommand LongPressedCommand { get => (ICommand)GetValue(LongPressedCommandProperty); set => SetValue(LongPressedCommandProperty, value); }
    }
}
