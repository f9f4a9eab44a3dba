/*
 * Shows the signatures for one attachment. The constructor passes the attachment id and file path
 * to the view model, and signatures reload from the view model each time the page appears or a
 * refresh event fires.
 */
using Common.CoreStandard.ViewModel;
using SmartManager.View.Cell;
using SmartManager.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    public partial class SignaturesPage : SignaturesPageXaml
    {
        public SignaturesPage(long attachmentId, string attachmentFilePath)
        {
            // FillAttachment runs before BindingContext is set, so bindings first see the filled
            // attachment.
            InitializeComponent();

            // params

            ViewModel.FillAttachment(attachmentId, attachmentFilePath);

            // init view
            BindingContext = ViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            RefreshSignatures();
        }

        private void OnRefresh(object sender, EventArgs e)
        {
            RefreshSignatures();
        }

        /// <summary>
        /// OnAppearing and OnRefresh don't wait for this reload to finish.
        /// </summary>
        public async void RefreshSignatures()
        {
            await ViewModel.RefreshSignatures();
        }
        
    }

    /// <summary>
    /// Gives the page a non-generic base class fixed to SignaturesViewModel.
    /// </summary>
    public class SignaturesPageXaml : BaseContentPage<SignaturesViewModel>
    {
        public SignaturesPageXaml()
        {
        }
    }
}
