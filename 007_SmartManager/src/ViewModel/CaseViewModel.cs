/*
 * Wraps one case record for data binding: FillCaseViewModel copies a Model.Case into
 * change-notifying properties, and ToCase builds a new Model.Case back from them for storage.
 * Setting DateFrom or DateTo to a different value rebuilds the display-only Term text. Setting
 * UserIdAdd recomputes AllowEdit against the signed-in user.
 */
using System;
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;
using Model = SmartManager.Model;
using SmartManager.Helpers;
using SmartManager.Properties;

namespace SmartManager.ViewModel
{
    public class CaseViewModel : BaseViewModel
    {
        private int _id;
        private string _name;
        private string _purpose;
        private DateTime _dateFrom;
        private DateTime _dateTo;
        private string _term;
        private string _status;
        private string _comm;
        private string _userIdAdd;
        private string _fioAdd;
        private bool _allowEdit;
        private DateTime _dateAdd;
        private bool _hasOrig;
        private bool _hasComm;
        private string _folderCode;

        private bool _isCurrent;
        private bool _isNew;


        /// <summary>
        /// Leaves every property at its default, so Term stays null and AllowEdit false until the
        /// matching setters run.
        /// </summary>
        public CaseViewModel() { }

        public CaseViewModel(Model.Case case_)
        {
            this.FillCaseViewModel(case_);
        }

        public int Id
        {
            get { return this._id; }
            set { this.SetPropertyChanged(ref this._id, value); }
        }
        public virtual string Name
        {
            get { return this._name; }
            set { this.SetPropertyChanged(ref this._name, value); }
        }
        public virtual string Purpose
        {
            get { return this._purpose; }
            set { this.SetPropertyChanged(ref this._purpose, value); }
        }
        public virtual DateTime DateFrom
        {
            get { return this._dateFrom; }
            set
            {
                var changed = this.SetPropertyChanged(ref this._dateFrom, value);
                // Only a real change triggers setTerm, so assigning the same date again does not
                // rebuild Term.
                if (changed) this.setTerm();
            }
        }
        public virtual DateTime DateTo
        {
            get { return this._dateTo; }
            set
            {
                var changed = this.SetPropertyChanged(ref this._dateTo, value);
                if (changed) this.setTerm();
            }
        }
        public string Term
        {
            get { return this._term; }
            set { this.SetPropertyChanged(ref this._term, value); }
        }
        public string Status
        {
            get { return this._status; }
            set { this.SetPropertyChanged(ref this._status, value); }
        }
        public virtual string Comm
        {
            get { return this._comm; }
            set { this.SetPropertyChanged(ref this._comm, value); }
        }
        public string UserIdAdd
        {
            get { return this._userIdAdd; }
            set
            {
                this.SetPropertyChanged(ref this._userIdAdd, value);
                // Recomputed on every assignment, even an unchanged one. AllowEdit is true only
                // when the value equals the current user's Id, so any other id gives false.
                this.AllowEdit = (value == Settings.CurrentUser.Id);
            }
        }
        public string FioAdd
        {
            get { return this._fioAdd; }
            set { this.SetPropertyChanged(ref this._fioAdd, value); }
        }
        public bool AllowEdit
        {
            get { return this._allowEdit; }
            set { this.SetPropertyChanged(ref this._allowEdit, value); }
        }
        public DateTime DateAdd
        {
            get { return this._dateAdd; }
            set { this.SetPropertyChanged(ref this._dateAdd, value); }
        }
        public bool HasOrig
        {
            get { return this._hasOrig; }
            set { this.SetPropertyChanged(ref this._hasOrig, value); }
        }
        public bool HasComm
        {
            get { return this._hasComm; }
            set { this.SetPropertyChanged(ref this._hasComm, value); }
        }
        public string FolderCode
        {
            get { return this._folderCode; }
            set { this.SetPropertyChanged(ref this._folderCode, value); }
        }


        public bool IsCurrent
        {
            get { return this._isCurrent; }
            set { this.SetPropertyChanged(ref this._isCurrent, value); }
        }
        public bool IsNew
        {
            get { return this._isNew; }
            set { this.SetPropertyChanged(ref this._isNew, value); }
        }


        /// <summary>
        /// Builds Term from both dates in dd.MM.yyyy form and leaves out any date that counts as
        /// unset. A set DateFrom gives the Since resource text, a space, the date and a trailing
        /// space. A set DateTo then appends the ToLower resource text, a space and its date. With
        /// neither date set, Term becomes the empty string.
        /// </summary>
        private void setTerm()
        {
            var term = String.Empty;
            // The second comparison also treats MinValue shifted into local time as unset, so such
            // a value is not printed as a real date.
            if (DateFrom != DateTime.MinValue && DateFrom != DateTime.MinValue.ToLocalTime())
            {
                var dateFrom = this.DateFrom.ToString("dd.MM.yyyy");
                term = Resources.Since + " " + dateFrom + " ";
            }
            if (DateTo != DateTime.MinValue && DateTo != DateTime.MinValue.ToLocalTime())
            {
                var dateTo = this.DateTo.ToString("dd.MM.yyyy");
                term = term + Resources.ToLower + " " + dateTo;
            }
            this.Term = term;
        }

        /// <summary>
        /// Dereferences case_ at once, so a null argument throws. Because DateFrom is assigned
        /// before DateTo, Term is first built from DateFrom alone and then rebuilt once DateTo
        /// changes. The offset dates are converted to local time, while DateAdd is copied
        /// unchanged.
        /// </summary>
        protected void FillCaseViewModel(Model.Case case_)
        {
            this.Id = case_.Id;
            this.Name = case_.Name;
            this.Purpose = case_.Purpose;
            this.DateFrom = case_.DateFromOffset.LocalDateTime;
            this.DateTo = case_.DateToOffset.LocalDateTime;
            this.Status = case_.Status;
            this.Comm = case_.Comm;
            this.UserIdAdd = case_.UserIdAdd;
            this.FioAdd = case_.FioAdd;
            this.DateAdd = case_.DateAdd;
            // Only the stored value 1 counts as true; 0 or any other number gives false.
            this.HasOrig = case_.HasOrig == 1;
            this.HasComm = case_.HasComm == 1;
            this.FolderCode = case_.FolderCode;

            // On tablets IsCurrent is left unchanged, so a fresh view model keeps false there. On
            // other idioms it marks the case whose Id matches Settings.CurrentCaseId.
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                this.IsCurrent = (case_.Id == Settings.CurrentCaseId);
            }
        }

        /// <summary>
        /// Writes the local DateFrom and DateTo and maps HasOrig and HasComm back to 1 or 0. Term,
        /// AllowEdit, IsCurrent and IsNew are not carried into the model.
        /// </summary>
        public Model.Case ToCase()
        {
            return new Model.Case
            {
                Id = this.Id,
                Name = this.Name,
                Purpose = this.Purpose,
                DateFrom = this.DateFrom,
                DateTo = this.DateTo,
                Status = this.Status,
                Comm = this.Comm,
                UserIdAdd = this.UserIdAdd,
                FioAdd = this.FioAdd,
                DateAdd = this.DateAdd,
                HasOrig = this.HasOrig ? 1 : 0,
                HasComm = this.HasComm ? 1 : 0,
                FolderCode = this.FolderCode,
            };
        }


    }
}
