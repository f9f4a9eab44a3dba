/*
 * Bindable form of a business object key, holding its definition details, its references and the
 * attachments bound to it. The constructor copies the model's scalar fields and appends its
 * references. Attachments starts empty and is not filled from the model.
 */
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using SmartManager.Model;
using System.Collections.Generic;

namespace SmartManager.ViewModel
{
    public class BusinessObjectKeyViewModel : BaseViewModel
    {
        private int _key;
        private string _definitionCode;
        private string _definitionName;
        private int _businessObjectKeyType;
        /// <summary>
        /// Starts as an empty list, so References is never null.
        /// </summary>
        private List<BusinessObjectReference> _references = new List<BusinessObjectReference>();
        private ObservableCollectionFast<AttachmentViewModel> _attachments = new ObservableCollectionFast<AttachmentViewModel>();

        public int Key
        {
            get => _key;
            set => SetPropertyChanged(ref _key, value);
        }

        public string DefinitionCode
        {
            get => _definitionCode;
            set => SetPropertyChanged(ref _definitionCode, value);
        }

        public string DefinitionName
        {
            get => _definitionName;
            set => SetPropertyChanged(ref _definitionName, value);
        }

        public int BusinessObjectKeyType
        {
            get => _businessObjectKeyType;
            set => SetPropertyChanged(ref _businessObjectKeyType, value);
        }

        public List<BusinessObjectReference> References
        {
            get => _references;
            set
            {
                // A null assignment is ignored and keeps the current list.
                if (value != null)
                {
                    SetPropertyChanged(ref _references, value);
                }
            }
        }

        public ObservableCollectionFast<AttachmentViewModel> Attachments
        {
            get => _attachments;
            set => SetPropertyChanged(ref _attachments, value);
        }

        public BusinessObjectKeyViewModel(BusinessObjectKey businessObjectKey)
        {
            Key = businessObjectKey.Key;
            DefinitionCode = businessObjectKey.DefinitionCode;
            DefinitionName = businessObjectKey.DefinitionName;
            BusinessObjectKeyType = businessObjectKey.BusinessObjectKeyType;
            // If the model has no reference list, References stays empty.
            if (businessObjectKey.References != null)
            {
                foreach (BusinessObjectReference reference in businessObjectKey.References)
                {
                    // Appends to the list this instance owns, rather than taking the model's list
                    // object.
                    References.Add(reference);
                }
            }
        }
    }
}
