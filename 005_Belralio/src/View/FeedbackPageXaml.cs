using Belralio.ViewModel;
using Common.CoreStandard;

namespace Belralio.View
{
    /// <summary>
    /// Класс страницы обратной связи
    /// </summary>
    public class FeedbackPageXaml : BelralioContentPageBase<FeedbackViewModel>
    {
    }
}
