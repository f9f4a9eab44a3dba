/*
 * View model for the form page, holding the button caption, the form's initialization data and a
 * callback for a successful submit.
 */
using System;

namespace FormioEngineStandard.ViewModel
{
    public class FormioViewModel : Common.CoreStandard.ViewModel.BaseViewModel
    {
        /// <summary>
        /// The caption defaults to the Perform resource text.
        /// </summary>
        private string _performButtonName = Properties.Resources.Perform;

        public string PerformButtonName
        {
            get => _performButtonName;
            set => SetPropertyChanged(ref _performButtonName, value);
        }

        public Model.FormInitializationResult FormInitializationResult { get; set; }

        public Action<Model.FormioSubmitResult> AfterFormSubmitSuccessAction { get; set; }
    }
}
