/*
 * Content page typed to EditCaseViewModel through BaseContentPage, adding no members of its own.
 */
using Common.CoreStandard.ViewModel;
using SmartManager.ViewModel;

namespace SmartManager.View
{
    public class EditCasePageXaml : BaseContentPage<EditCaseViewModel>
    {
    }
}
