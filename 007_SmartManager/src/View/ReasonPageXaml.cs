/*
 * Declares a page typed to ReasonPageViewModel that adds nothing to its base, and event arguments
 * that carry one reason string.
 */
using System;

using Xamarin.Forms;
using Common.CoreStandard.ViewModel;
using Syncfusion.XForms.Buttons;
using MR.Gestures;

namespace SmartManager.View
{
    public class ReasonPageXaml : BaseContentPage<ViewModel.ReasonPageViewModel>
    {
        public ReasonPageXaml()
        {
        }
    }

    public class ReasonEventArgs : EventArgs
    {
		public string Reason { get; set; }

		/// <summary>
		/// Reason stays null here until it is assigned.
		/// </summary>
		public ReasonEventArgs() { }
		
		public ReasonEventArgs(string reason)
        {
			Reason = reason;
        }
    }
}
