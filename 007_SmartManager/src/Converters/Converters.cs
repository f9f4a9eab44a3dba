/*
 * Binding converters that turn task and case data into UI values. They map status strings to
 * flags, icons or text, numbers to a zero test, dates and flags to colours, and strings to another
 * case or a shortened form. Status checks treat "+" as done. Every ConvertBack throws
 * NotSupportedException, so these suit only one-way bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using AppResources = SmartManager.Properties.Resources;

namespace SmartManager.Converters
{
    /// <summary>
    /// Task status "+" (done) to true.
    /// </summary>
    public class IsDoneStatusConverter : IValueConverter
    {
        /// <summary>
        /// The as-cast turns non-strings into null, which gives false here and true in
        /// IsNotDoneStatusConverter, so a missing status counts as not done.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value as string == "+";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class IsNotDoneStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value as string != "+";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class IsEqualZeroConverter : IValueConverter
    {
        /// <summary>
        /// Convert.ToInt32 gives 0 for null, so null reads as zero; a non-numeric string throws
        /// FormatException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => System.Convert.ToInt32(value) == 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Status to its icon; ConverterParameter True asks for the subtask icons, which also mark tasks not yet done.
    /// </summary>
    public class StatusImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any parameter whose text is "True" in any case, a bool true included, selects the
            // subtask icons.
            var subtask = string.Equals(parameter?.ToString(), "True", StringComparison.OrdinalIgnoreCase);
            switch (value as string)
            {
                case "+": return subtask ? "accept_mid.png" : "ok_green.png";
                case "-": return "failed.png";
                // A task row whose status is neither "+" nor "-" gets no image.
                default: return subtask ? "empty_circle.png" : null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class FavoriteImageConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed bool true gives the filled star; null or any other type gives the border.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? "sm_star.png" : "sm_star_border.png";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A plan date that has passed shows red.
    /// </summary>
    public class PlanDateToColorConverter : IValueConverter
    {
        /// <summary>
        /// MinValue means no plan date and never turns red. Any other date earlier than local
        /// DateTime.Now does, so a date an hour ago returns Red.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTime date && date != DateTime.MinValue && date < DateTime.Now ? Color.Red : Color.Default;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Highlights the current row.
    /// </summary>
    public class ListItemColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? Color.FromHex("#E7F3FF") : Color.White;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Menu group headers take the menu background; the unnamed first group stays white.
    /// </summary>
    public class GroupHeaderColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value as string))
                return Color.White;
            // Falls back to LightGray when no Application is running or the key is missing. A
            // found resource is returned as is, with no check that it is a Color.
            return Application.Current != null && Application.Current.Resources.TryGetValue("MenuBackgroundColor", out var color) ? color : Color.LightGray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// ConverterParameter "u" gives upper case, "l" lower case.
    /// </summary>
    public class StringCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            switch (parameter as string)
            {
                // ToUpper and ToLower use the current culture, not the culture argument; any other
                // parameter returns the text unchanged.
                case "u": return text?.ToUpper();
                case "l": return text?.ToLower();
                default: return text;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Cuts the text to ConverterParameter characters, ending it with "…".
    /// </summary>
    public class StringMaxLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            // A null parameter converts to 0, which turns every non-empty text into "…". With 5,
            // "Meeting notes" becomes "Meeti…".
            var max = System.Convert.ToInt32(parameter);
            return text == null || text.Length <= max ? text : text.Substring(0, max) + "…";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Case status: "+" done, anything else in work.
    /// </summary>
    public class CaseStatusToStringConverter : IValueConverter
    {
        /// <summary>
        /// Null or empty status reads as in work, as in Case.Status.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value as string == "+" ? AppResources.DoneCase : AppResources.InWork;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
