/*
 * Event data that carries one CaseViewModel, so a handler receives the case the event concerns.
 */
using SmartManager.ViewModel;
using System;

namespace SmartManager.View
{
    public class CaseEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Case stays null until it is assigned.
        /// </summary>
        public CaseEventArgs() { }

        public CaseEventArgs(CaseViewModel caseViewModel)
        {
            this.Case = caseViewModel;
        }

        #endregion

        #region Properties

        public CaseViewModel Case { get; set; }

        #endregion
    }
}
