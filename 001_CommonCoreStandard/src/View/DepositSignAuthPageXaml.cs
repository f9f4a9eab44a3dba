/*
 * Declares a Xamarin.Forms page typed to DepositSignAuthViewModel whose constructors only forward
 * to the generic BaseContentPage base.
 */
using Common.CoreStandard.ViewModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.CoreStandard.View
{
    public class DepositSignAuthPageXaml : BaseContentPage<DepositSignAuthViewModel>
    {
        #region Constructor
        public DepositSignAuthPageXaml()
        {
        }

        /// <summary>
        /// Hands the supplied view model to the base constructor unchanged.
        /// </summary>
        public DepositSignAuthPageXaml(DepositSignAuthViewModel viewModel)
            : base(viewModel)
        {

        }
        #endregion Constructor
    }
}
