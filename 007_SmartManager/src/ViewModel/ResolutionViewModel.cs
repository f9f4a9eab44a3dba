/*
 * Presents one resolution row, a TaskInfo, as a bindable item for a resolution list. The
 * constructor copies the row's fields, formats the plan date as text, and sorts participants by
 * role into co-executor and observer lists. It also keeps a command supplied by the caller. The
 * computed properties turn the flags and list sizes into row heights, paddings, column widths and
 * icon names for the layout. ChangeResponsible passes this item to the supplied command.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common.CoreStandard;
using SmartManager.Helpers;
using SmartManager.Model;
using Xamarin.Forms;

namespace SmartManager.ViewModel
{
    public class ResolutionViewModel : DetailViewModel
    {
        public ResolutionViewModel()
        {

        }

        /// <summary>
        /// The plan date becomes "dd.MM.yyyy" in the offset's own time, or an empty string when the
        /// offset is MinValue. IsDone is true only for Status "+".
        /// </summary>
        public ResolutionViewModel(TaskInfo resolution, ICommand changeResponsibleCommand)
        {
            Id = resolution.Id;
            Declarer = resolution.Declarer;
            Performer = resolution.Performer;
            PerformerId = resolution.PerformerId;
            IsResponsible = resolution.IsResponsible;
            Descript = resolution.Descript;
            DatePlan = resolution.DatePlanOffset != System.DateTimeOffset.MinValue ? resolution.DatePlanOffset.ToString("dd.MM.yyyy") : string.Empty;
            NeedApprove = resolution.NeedApprove;
            IsDone = resolution.Status == "+";
            Role = resolution.Role;
            // Roles are matched exactly. A null Participants list leaves both lists empty, and
            // participants with other roles are ignored.
            if (resolution.Participants != null)
            {
                foreach (var p in resolution.Participants)
                {
                    if (p.Role == "COEXECUTOR")
                    {
                        CoExecutors.Add(p);
                    }
                    if (p.Role == "OBSERVER")
                    {
                        Observers.Add(p);
                    }
                }
            }
            ChangeResponsibleCommand = changeResponsibleCommand;
        }

        #region Properties

        private int _id;

        public int Id
        {
            get => _id;
            set => SetPropertyChanged(ref _id, value);
        }

        private string _declarer;

        public string Declarer
        {
            get => _declarer;
            set => SetPropertyChanged(ref _declarer, value);
        }

        private string _performer;

        public string Performer
        {
            get => _performer;
            set => SetPropertyChanged(ref _performer, value);
        }

        private string _performerId;

        public string PerformerId
        {
            get => _performerId;
            set => SetPropertyChanged(ref _performerId, value);
        }

        private bool _isResponsible;

        public bool IsResponsible
        {
            get => _isResponsible;
            set
            {
                SetPropertyChanged(ref _isResponsible, value);
                // A responsible performer is drawn in the fixed red hex color; otherwise the app's
                // "TextColor" resource is used.
                PerformerColor = _isResponsible ? Color.FromHex("#AB5256") : (Color)ApplicationBase.Current.Resources["TextColor"];
            }
        }

        private string _descript;

        public string Descript
        {
            get => _descript;
            set => SetPropertyChanged(ref _descript, value);
        }

        private string _datePlan;

        public string DatePlan
        {
            get => _datePlan;
            set => SetPropertyChanged(ref _datePlan, value);
        }

        private bool _needApprove;

        public bool NeedApprove
        {
            get => _needApprove;
            set => SetPropertyChanged(ref _needApprove, value);
        }

        private Color _performerColor;

        public Color PerformerColor
        {
            get => _performerColor;
            set => SetPropertyChanged(ref _performerColor, value);
        }

        private bool _isDublicateText;

        public bool IsDublicateText
        {
            get => _isDublicateText;
            set => SetPropertyChanged(ref _isDublicateText, value);
        }

        private bool _isDone;

        public bool IsDone
        {
            get => _isDone;
            set => SetPropertyChanged(ref _isDone, value);
        }

        private string _role;

        public string Role
        {
            get => _role;
            set => SetPropertyChanged(ref _role, value);
        }

        private List<Participant> _coExecutors = new List<Participant>();

        public List<Participant> CoExecutors
        {
            get => _coExecutors;
            set => SetPropertyChanged(ref _coExecutors, value);
        }

        /// <summary>
        /// Joins the participants with ", " using each Participant's ToString.
        /// </summary>
        public string CoExecutorsString => string.Join(", ", CoExecutors);

        /// <summary>
        /// A star row when there is at least one co-executor; otherwise a zero-height row.
        /// ObserversHeight works the same way.
        /// </summary>
        public GridLength CoExecutorsHeight
        {
            get
            {
                if (CoExecutors.Count != 0)
                    return new GridLength(1, GridUnitType.Star);

                return new GridLength(0, GridUnitType.Absolute);
            }
        }

        private List<Participant> _observers = new List<Participant>();

        public List<Participant> Observers
        {
            get => _observers;
            set => SetPropertyChanged(ref _observers, value);
        }

        public string ObserversString => string.Join(", ", Observers);

        public GridLength ObserversHeight
        {
            get
            {
                if (Observers.Count != 0)
                    return new GridLength(1, GridUnitType.Star);

                return new GridLength(0, GridUnitType.Absolute);
            }
        }

        public ICommand ChangeResponsibleCommand { get; }

        #endregion Properties

        #region Calculated properties
        /// <summary>
        /// IsDublicateText drops the bottom padding: true gives (5,5,5,0) and false gives
        /// (5,5,5,5).
        /// </summary>
        public Thickness GridPadding => new Thickness(5, 5, 5, IsDublicateText ? 0 : 5);

        public Thickness CellPadding => new Thickness(0, 0, 0, IsDublicateText ? 0 : 5);

        public string ControlImage => NeedApprove ? "k_letter_red.png" : "";

        /// <summary>
        /// A 26-unit column holds the approval icon only when NeedApprove is set; otherwise the
        /// column is zero width, matching the empty ControlImage.
        /// </summary>
        public double ControlColumnWidth => NeedApprove ? 26 : 0;

        public string DoneImage => IsDone ? "accept_mid.png" : "";
        #endregion

        /// <summary>
        /// Passes this item to the command from the second constructor. The parameterless
        /// constructor leaves that command null.
        /// </summary>
        public void ChangeResponsible()
        {
            ChangeResponsibleCommand.Execute(this);
        }
    }
}
