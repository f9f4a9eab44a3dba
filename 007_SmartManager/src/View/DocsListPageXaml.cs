/*
 * Declares a content page typed to DocumentsViewModel through the generic base page, adding no
 * behaviour of its own.
 */
namespace SmartManager.View
{
    using Xamarin.Forms;
    using ViewModel;

    /// <summary>
    /// Documents List Page
    /// </summary>
    public class DocsListPageXaml : Common.CoreStandard.ViewModel.BaseContentPage<DocumentsViewModel>
    {
        public DocsListPageXaml()
        {
        }
    }
}
