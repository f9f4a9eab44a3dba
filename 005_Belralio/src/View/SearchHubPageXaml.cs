using Belralio.ViewModels;
using Common.CoreStandard;

namespace Belralio.View
{
    /// <summary>
    /// Класс отображения страницы поиска сообществ
    /// </summary>
    public class SearchHubPageXaml : BelralioContentPageBase<SearchHubsViewModel>
    {
    }
}
