using System;
using System.Globalization;
using Common.CoreStandard.Converters;

namespace Belralio.Converters
{
    /// <summary>
    /// Time of a chat message: the time alone for today's messages, the date and time for older ones.
    /// </summary>
    public class ChatDateToStringConverter : DateToString
    {
        protected override string Format(DateTime date, CultureInfo culture) => date.ToString(date.Date == DateTime.Today ? "t" : "g", culture);
    }
}
