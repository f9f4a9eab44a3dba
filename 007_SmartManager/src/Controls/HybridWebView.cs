namespace SmartManager.Controls
{
    /// <summary>
    /// The form.io web view, fed with the app's own form model.
    /// </summary>
    public class HybridWebView : FormioEngineStandard.Controls.HybridWebView
    {
        public new Model.FormInitializationResult FormInitializationResult { get; set; }
    }
}
