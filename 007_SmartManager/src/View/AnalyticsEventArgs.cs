/*
 * Event arguments that carry one analytics view model to handlers, given to the constructor or set
 * later.
 */
using System;
using SmartManager.ViewModel;

namespace SmartManager.View
{
    public class AnalyticsEventArgs : EventArgs
    {
        public AnalyticsViewModel Analytics { get; set; }

        /// <summary>
        /// Leaves Analytics null until a caller assigns it.
        /// </summary>
        public AnalyticsEventArgs() { }
        public AnalyticsEventArgs(AnalyticsViewModel analyticsViewModel)
        {
            Analytics = analyticsViewModel;
        }
    }
}
