/*
 * Carries the chosen date to DateSelected handlers.
 */
using System;

namespace Common.CoreStandard.Controls
{
	public class DateSelectedEventArgs : EventArgs
	{
		public DateSelectedEventArgs(DateTime date)
		{
			Date = date;
		}

		public DateTime Date { get; }
	}
}
