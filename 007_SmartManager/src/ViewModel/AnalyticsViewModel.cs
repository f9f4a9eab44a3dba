/*
 * Bindable wrapper around one Analytics record. FillAnalyticsViewModel copies the stored fields
 * in, and ToAnalytics builds a new record from them for saving. IsCurrent is derived from the
 * saved current-analytics id on devices other than tablets.
 */
using System;
using System.Collections.Generic;

using Common.CoreStandard.ViewModel;

using SmartManager.Helpers;
using SmartManager.Model;

using Device = Xamarin.Forms.Device;

namespace SmartManager.ViewModel
{
    public class AnalyticsViewModel : BaseViewModel
    {
        private string _id;
        private string _name;
        private string _filterDialog;
        /// <summary>
        /// Not set by FillAnalyticsViewModel and not copied by ToAnalytics.
        /// </summary>
        private Dictionary<string, object> _filterParameters;
        private DateTimeOffset _dateFrom;
        private DateTimeOffset _dateTo;
        private string _folderCode;
        private bool _isCurrent;
        private bool _isNew;

        public string Id
        {
            get => _id;
            set => SetPropertyChanged(ref _id, value);
        }

        public virtual string Name
        {
            get => _name;
            set => SetPropertyChanged(ref _name, value);
        }
        
        public string FilterDialog
        {
            get => _filterDialog;
            set => SetPropertyChanged(ref _filterDialog, value);
        }

        public Dictionary<string, object> FilterParameters
        {
            get => _filterParameters;
            set => SetPropertyChanged(ref _filterParameters, value);
        }

        public virtual DateTimeOffset DateFrom
        {
            get => _dateFrom;
            set => SetPropertyChanged(ref _dateFrom, value);
        }

        public virtual DateTimeOffset DateTo
        {
            get => _dateTo;
            set => SetPropertyChanged(ref _dateTo, value);
        }

        public string FolderCode
        {
            get => _folderCode;
            set => SetPropertyChanged(ref _folderCode, value);
        }

        public bool IsCurrent
        {
            get => _isCurrent;
            set => SetPropertyChanged(ref _isCurrent, value);
        }

        public bool IsNew
        {
            get => _isNew;
            set => SetPropertyChanged(ref _isNew, value);
        }

        public AnalyticsViewModel()
        {
            
        }

        /// <summary>
        /// The analytics argument must be non-null, because its fields are read directly.
        /// </summary>
        public AnalyticsViewModel(Analytics analytics)
        {
            FillAnalyticsViewModel(analytics);
        }

        protected void FillAnalyticsViewModel(Analytics analytics)
        {
            Id = analytics.Id;
            Name = analytics.Name;
            FilterDialog = analytics.FilterDialog;
            FolderCode = analytics.FolderCode;
            DateFrom = analytics.DateFrom;
            DateTo = analytics.DateTo;
            // On tablets IsCurrent is not assigned here and keeps its existing value, false for a
            // new instance.
            if (Device.Idiom != Xamarin.Forms.TargetIdiom.Tablet)
            {
                IsCurrent = analytics.Id == Settings.CurrentAnalyticsId;
            }            
        }

        /// <summary>
        /// FilterParameters, IsCurrent and IsNew are not carried into the new record.
        /// </summary>
        public Analytics ToAnalytics()
        {
            return new Analytics
            {
                Id = Id,
                Name = Name,
                FilterDialog = FilterDialog,
                FolderCode = FolderCode,
                DateFrom = DateFrom,
                DateTo = DateTo
            };
        }
    }
}
