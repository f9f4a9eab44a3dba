/*
 * Shows two buttons as a toggle in which exactly one is highlighted, starting with the first.
 * Tapping the highlighted button does nothing. Tapping the other one runs its bound command and
 * then swaps the highlight. The two bindable properties feed those commands in through change
 * callbacks that copy each new value into the plain properties the tap handlers read.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.Controls
{
    public partial class ButtonSwitcher : StackLayout
    {
        public ICommand FirstButtonCommand { get; set; }
        public ICommand SecondButtonCommand { get; set; }

        /// <summary>
        /// Which button is selected is stored only as its background color, so setting either
        /// button's BackgroundColor elsewhere changes which tap is ignored.
        /// </summary>
        private readonly Color _activeColor = Color.FromHex("#e3e5e8");
        private readonly Color _inActiveColor = Color.Transparent;

        public ButtonSwitcher()
        {
            InitializeComponent();

            FirstButton.BackgroundColor = _activeColor;
            SecondButton.BackgroundColor = _inActiveColor;

            FirstButton.Command = new Command(() =>
            {
                // Returning early means the bound command runs only when the selection actually
                // changes, not on repeated taps.
                if(FirstButton.BackgroundColor.Equals(_activeColor))
                {
                    return;
                }
                // The highlight still swaps below when no command is bound or CanExecute returns
                // false.
                if (FirstButtonCommand != null && FirstButtonCommand.CanExecute(null))
                {
                    FirstButtonCommand.Execute(null);
                }
                FirstButton.BackgroundColor = _activeColor;
                SecondButton.BackgroundColor = _inActiveColor;
            });

            SecondButton.Command = new Command(() =>
            {
                if (SecondButton.BackgroundColor.Equals(_activeColor))
                {
                    return;
                }
                if (SecondButtonCommand != null && SecondButtonCommand.CanExecute(null))
                {
                    SecondButtonCommand.Execute(null);
                }
                FirstButton.BackgroundColor = _inActiveColor;
                SecondButton.BackgroundColor = _activeColor;
            });
        }

        /// <summary>
        /// The callback, not GetValue, is what carries a bound command into FirstButtonCommand.
        /// </summary>
        public static readonly BindableProperty FirstButtonCommandProperty = BindableProperty.Create(
            propertyName: "FirstButtonCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(ButtonSwitcher),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: firstButtonCommandPropertyChanged);

        private static void firstButtonCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (bindable as ButtonSwitcher);
            if (obj != null)
            {
                // A value that is not an ICommand becomes null, so later taps only swap colors.
                obj.FirstButtonCommand = newValue as ICommand;
            }
        }

        public static readonly BindableProperty SecondButtonCommandProperty = BindableProperty.Create(
            propertyName: "SecondButtonCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(ButtonSwitcher),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: secondButtonCommandPropertyChanged);

        private static void secondButtonCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (bindable as ButtonSwitcher);
            if (obj != null)
            {
                // Same copy as the first callback, for the second button's command.
                obj.SecondButtonCommand = newValue as ICommand;
            }
        }
    }
}
