/*
 * Makes three switches act like radio buttons, so turning one on turns the other two off and
 * turning the active switch off is undone.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlView : StackLayout
    {
        List<Switch> _switches;
        /// <summary>
        /// Set while the other switches are being turned off, so the Toggled events this raises
        /// return early.
        /// </summary>
        private bool _autoToggle;

        public ControlView()
        {
            InitializeComponent();
            _switches = new List<Switch>() { mySwitch, onControlSwitch, subordinateTasksSwitch };
        }

        private void onToggled(object sender, ToggledEventArgs e)
        {
            if (_autoToggle)
                return;

            var currentSwitch = (Switch)sender;

            // Reverting the switch re-enters this handler with the value true.
            if (!e.Value)
            {
                currentSwitch.IsToggled = true;
                return;
            }

            _autoToggle = true;

            foreach (var s in _switches.Where(sw => sw.Id != currentSwitch.Id).ToList())
            {
                s.IsToggled = false;
            }

            _autoToggle = false;
        }

    }
}
