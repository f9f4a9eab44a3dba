namespace SmartManager.View
{
    public partial class EditCasePage : global::SmartManager.View.EditCasePageXaml
    {
    }
}
