/*
 * Loads and lists the signatures of one attachment. FillAttachment has to be called first: its id
 * chooses which signatures the repository returns, and its file path is given to every
 * SignatureViewModel that is built. RefreshSignatures fetches the signatures, wraps each one in a
 * view model and replaces the bound collection's contents in a single Reset call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using EUSignStandardCommon;
using EUSignStandardCommon.Helpers;
using SmartManager.Model;
using SmartManager.Repository;

namespace SmartManager.ViewModel
{
    public class SignaturesViewModel : BaseViewModel
    {
        private ObservableCollectionFast<SignatureViewModel> _signatures;
        public long AttachmentId;
        public string AttachmentFilePath;

        public SignaturesViewModel()
        {
            Signatures = new ObservableCollectionFast<SignatureViewModel>();
        }

        public void FillAttachment(long attachmentId, string attachmentFilePath)
        {
            AttachmentId = attachmentId;
            AttachmentFilePath = attachmentFilePath;
        }
        
        public ObservableCollectionFast<SignatureViewModel> Signatures
        {
            get => _signatures;
            set => SetPropertyChanged(ref _signatures, value);
        }

        public async Task RefreshSignatures()
        {
            // Returns at once while IsBusy is set; the Busy scope covers both the load and the
            // reset.
            if (IsBusy)
            {
                return;
            }
            
            using (new Busy(this))
            {
                ResetSignatures(await LoadSignatures());
            }
        }

        protected async Task<IEnumerable<SignatureViewModel>> LoadSignatures()
        {
            var signatures = await SignatureRepository.GetAttachmentSignatures(AttachmentId);

            // A null result becomes an empty list, so the collection is cleared rather than left
            // showing old items.
            return signatures != null ? getViewModels(signatures) : new List<SignatureViewModel>();
        }

        private void ResetSignatures(IEnumerable<SignatureViewModel>signatures)
        {
            // A null sequence leaves the current items as they are.
            if (signatures == null)
                return;

            // Copies into a list so the sequence is enumerated only once before Reset replaces the
            // whole collection.
            var signaturesList = new List<SignatureViewModel>(signatures);
            
            Signatures.Reset(signaturesList);
        }
        
        /// <summary>
        /// Создание вью-моделей подписей для отображения в коллекции
        /// </summary>
        /// <param name="signatures"> Список подписей</param>
        private IEnumerable<SignatureViewModel> getViewModels(IEnumerable<Signature> signatures)
        {
            var attachmentViewModels = new List<SignatureViewModel>();
            
            // A null input yields an empty list instead of throwing.
            foreach (var signature in signatures ?? new List<Signature>())
                attachmentViewModels.Add(new SignatureViewModel(signature, AttachmentFilePath));
            
            return attachmentViewModels;
        }
    }
}
