using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Belralio.Helpers;
using Belralio.Resources;
using Belralio.ViewModel;
using Acr.UserDialogs;

namespace Belralio.View
 {
    /// <summary>
    /// Base page for the create chat view.
    /// </summary>
    public class CreateChatPageXaml : BelralioContentPageBase<ChatViewModel>
    {
        #region Constructor

        /// <summary>
        /// Constructor is protected to let derived classes have the possibility to implement their own constructor to do stuff
        /// before or after calling this default one
        /// </summary>
        protected CreateChatPageXaml()
        {
        }


        /// <summary>
        /// Default Constructor takes only the viewModel as an argument since the site should only be visibile and reachable when
        /// a viewModel exists
        /// 
        /// Assigns the viewModel that contains all the logic and data
        /// </summary>
        /// 
        /// <param name="viewModel">Object of Type ChatViewModel</param>
        protected CreateChatPageXaml(ChatViewModel viewModel) : base(viewModel)
        {
        }

        #endregion
    }
}
