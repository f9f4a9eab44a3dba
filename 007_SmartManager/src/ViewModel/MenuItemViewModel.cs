using System;
using Common.CoreStandard.ViewModel;

namespace SmartManager.ViewModel
{
    /// <summary>
    /// One row of the menu. Code is a folder code or one of the INTERNAL_ codes.
    /// </summary>
    public class MenuItemViewModel : BaseViewModel
    {
        private string _name;
        private int _count;
        private bool _isLast;

        public string Code { get; set; }

        public string Name
        {
            get => _name;
            set => SetPropertyChanged(ref _name, value);
        }

        public int Count
        {
            get => _count;
            set => SetPropertyChanged(ref _count, value);
        }

        public string Icon { get; set; }

        public bool IsLast
        {
            get => _isLast;
            set => SetPropertyChanged(ref _isLast, value);
        }

        /// <summary>
        /// Set by the row's cell to show the tap; raised when the row is tapped.
        /// </summary>
        public EventHandler Tap { get; set; }
    }

    public class MenuTaskItemViewModel : MenuItemViewModel
    {
    }

    public class MenuCaseItemViewModel : MenuItemViewModel
    {
    }

    public class MenuAnalyticsItemViewModel : MenuItemViewModel
    {
    }

    /// <summary>
    /// A mobility process; Type is the process type id.
    /// </summary>
    public class MenuMobilityItemViewModel : MenuItemViewModel
    {
        public string IconUrl
        {
            get => Icon;
            set => Icon = value;
        }

        public string Type { get; set; }

        public EventHandler TappedCommand { get; set; }
    }
}
