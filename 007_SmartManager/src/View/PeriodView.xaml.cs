/*
 * Builds a period picker from XAML with DateFrom and DateTo elements, and the two-date constructor
 * presets both after the base constructor has built them.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PeriodView : StackLayout
    {
        public PeriodView()
        {
            InitializeComponent();
            // Clearing first leaves exactly one recognizer, the tap recognizer, whatever the XAML
            // declared.
            GestureRecognizers.Clear();
            GestureRecognizers.Add(new TapGestureRecognizer());
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so DateFrom and DateTo exist before
        /// being assigned.
        /// </summary>
        public PeriodView(DateTime dateFrom,DateTime dateTo) : this()
        {
            DateFrom.Date = dateFrom;
            DateTo.Date = dateTo;
        }
    }
}
