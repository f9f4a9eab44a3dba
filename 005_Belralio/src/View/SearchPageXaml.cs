using Belralio.ViewModel;
using Common.CoreStandard.ViewModel;

namespace Belralio.View
{
    /// <summary>
    /// Класс страницы поиска
    /// </summary>
    public class SearchPageXaml : BaseTabbedPage<SearchViewModel>
    {
    }
}
