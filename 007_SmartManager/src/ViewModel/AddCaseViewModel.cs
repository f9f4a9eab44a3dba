/*
 * View model for creating a case; it holds the folder, the chosen participants, the staged
 * attachments and a name-sorted list of cached users. AddCase creates the case through the
 * repository. When the returned ID is positive, it stores that ID as Id, starts adding the
 * participants and attaches each staged file to the new case. Participants and attachments are
 * handled only after the case exists, because both need its Id. When either of them fails, the
 * user sees a toast, but the value AddCase returns does not change.
 */
using Common.CoreStandard.Tools;
using Realms;
using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.Model.Result;
using SmartManager.Model.TaskKey;
using SmartManager.Properties;
using SmartManager.Repository;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Common.CoreStandard.ViewModel;

namespace SmartManager.ViewModel
{
    public class AddCaseViewModel : CaseViewModel
    {
        private Realm _realm = RealmHelper.GetInstance();
        private CaseFolder _folder;
        private ObservableCollectionFast<AttachmentViewModel> _attachments = new ObservableCollectionFast<AttachmentViewModel>();

        private ObservableCollection<Common.CoreStandard.Model.User> _participants = new ObservableCollection<Common.CoreStandard.Model.User>();
        private ObservableCollectionFast<Common.CoreStandard.Model.User> _allUsers = new ObservableCollectionFast<Common.CoreStandard.Model.User>();
        public AddCaseViewModel()
        {
            var allUsers = _realm.All<UserInfo>().ToList().OrderBy(i => i.Name);
            AllUsers.Reset(allUsers.Select(info => info.ToUser()).ToList());
        }

        public ObservableCollectionFast<AttachmentViewModel> Attachments
        {
            get => _attachments;
            set => SetPropertyChanged(ref _attachments, value);
        }

        public ObservableCollection<Common.CoreStandard.Model.User> Participants
        {
            get => _participants;
            set => SetPropertyChanged(ref _participants, value);
        }

        public ObservableCollectionFast<Common.CoreStandard.Model.User> AllUsers
        {
            get => _allUsers;
            set => SetPropertyChanged(ref _allUsers, value);
        }

        public CaseFolder Folder
        {
            get => _folder;
            set => SetPropertyChanged(ref _folder, value);
        }

        public async Task<bool> AddCase()
        {
            // Folder may be null, and then a null folder code is sent.
            var addCaseResult = await CaseRepository.AddCase(Name, Purpose, DateFrom, DateTo, Comm, Folder?.Code);
            var success = false;
            // Success needs an ID entry greater than zero. A missing ID, or an ID of 0, leaves
            // success false and skips both participants and attachments.
            if (addCaseResult.ContainsKey("ID") && (long) addCaseResult["ID"] > 0)
            {
                success = true;
                // Id is set before addParticipants and the attachment loop because both of them
                // read it.
                Id = int.Parse(addCaseResult["ID"].ToString());
                // addParticipants is async void and is not awaited, so the attachment uploads
                // below start without waiting for the member change to finish.
                addParticipants();
                // The files uploaded on the page are attached with the new case's key, as the case page attaches its own.
                foreach (var attachment in Attachments)
                {
                    var result = await AttachmentRepository.AddAttachment(new CaseKey(Id), attachment.FileName, attachment.TempName);
                    if (!result.Success)
                        ApplicationBase.Current.ShowToast(string.IsNullOrEmpty(result.ErrorMessage) ? Resources.ErrorWhileAddingAttachment : result.ErrorMessage);
                }
            }

            return success;
        }

        private async void addParticipants()
        {
            // An empty participant list sends no member-change request.
            if (Participants.Count == 0)
                return;
            var result = await CaseRepository.ChangeMembers(Id, Participants.ToList<Common.CoreStandard.Model.User>(), null);
            if (!result.Success)
                ApplicationBase.Current.ShowToast(Resources.ErrorWhileAddingParticipantsToCase);
        }
    }
}
