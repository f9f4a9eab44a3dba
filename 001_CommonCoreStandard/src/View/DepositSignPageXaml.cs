using Common.CoreStandard.ViewModel;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Page type bound to DepositSignViewModel through the BaseContentPage generic argument.
    /// </summary>
    public class DepositSignPageXaml : BaseContentPage<DepositSignViewModel>
    {
        public DepositSignPageXaml()
        {
        }

        public DepositSignPageXaml(DepositSignViewModel viewModel)
            : base(viewModel)
        {
        }
    }
}
