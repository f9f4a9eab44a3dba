/*
 * Popup that edits the status and date range of the shared document filter. The constructor copies
 * the singleton's status and dates into local fields. The two switches and the date pickers change
 * only those copies. When the popup is closed by a background click or the back button,
 * updateFilter writes the copies back to the singleton and broadcasts a reload if anything
 * differs. The switches behave as a radio pair, and _autoToggle suppresses the handler while one
 * switch clears the other.
 */
using Common.CoreStandard;
using Rg.Plugins.Popup.Pages;
using SmartManager.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterPage : PopupPage
    {
        /// <summary>
        /// Переключатели
        /// </summary>
        private List<Switch> _switches;
        /// <summary>
        /// Внутренее событие переключателя
        /// </summary>
        private bool _autoToggle;

        /// <summary>
        /// Экземпляр фильтра
        /// </summary>
        private DocumentFilter _filter;
        /// <summary>
        /// Статус
        /// </summary>
        private DocumentFilter.StatusItem _statusValue;
        /// <summary>
        /// Значение даты начало
        /// </summary>
        private DateTime _dateFromValue;
        /// <summary>
        /// Значение даты конец
        /// </summary>
        private DateTime _dateToValue;

        /// <summary>
        /// Конструктор
        /// </summary>
        public FilterPage()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because the switch fields are created there.
            _switches = new List<Switch>() { activeSwitch, processedSwitch };
            BackgroundClicked += onCloseFilter;
            _filter = DocumentFilter.GetInstance();
            _statusValue = _filter.Status;
            _dateFromValue = _filter.DateFrom;
            _dateToValue = _filter.DateTo;

            // Runs last because it reads the local copies loaded above.
            initView();
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        private void initView()
        {
            // состояния
            activeSwitch.IsToggled = _statusValue == DocumentFilter.StatusItem.Active;
            // If the status is neither value, both switches start off.
            processedSwitch.IsToggled = _statusValue == DocumentFilter.StatusItem.Done;

            // Handlers are attached after the initial IsToggled assignments, so those assignments
            // do not reach onToggled.
            foreach (var item in _switches)
                item.Toggled += onToggled;

            // даты
            dateFrom.IsEnabled = dateTo.IsEnabled = _statusValue == DocumentFilter.StatusItem.Done;
            var defDate = new DateTime(1970, 1, 2);
            // This pair is the marker that statusChanged stores for Active. When it is present,
            // the pickers show the last 14 days instead of the marker dates.
            if (_dateFromValue == defDate & _dateToValue == DateTime.MinValue)
            {
                dateFrom.Date = DateTime.Now.AddDays(-14);
                dateTo.Date = DateTime.Now;
            }
            else
            {
                dateFrom.Date = _dateFromValue;
                dateTo.Date = _dateToValue;
            }
        }

        /// <summary>
        /// Переключатели
        /// </summary>
        private void onToggled(object sender, ToggledEventArgs e)
        {
            // действия только по нажатию пользователя
            if (_autoToggle)
                return;

            var currentSwitch = (Switch)sender;
            // активный не может быть отжат
            if (!e.Value)
            {
                // Turning a switch off is undone. The reassignment raises Toggled again with true,
                // so the rest of the handler runs in that nested call.
                currentSwitch.IsToggled = true;
                return;
            }

            // The flag makes onToggled return early for the switches cleared here; otherwise its
            // off-revert would turn them back on.
            _autoToggle = true;
            foreach (var item in _switches.Where(sw => sw.Id != currentSwitch.Id))
                item.IsToggled = false;
            _autoToggle = false;

            // Only switches that are now on reach this point.
            statusChanged(currentSwitch == activeSwitch ? DocumentFilter.StatusItem.Active : DocumentFilter.StatusItem.Done);
        }

        /// <summary>
        /// Выбор даты начала
        /// </summary>
        private void onDateFromSelected(object sender, DateChangedEventArgs e)
        {
            // Only the local copy changes; the singleton is updated on close.
            _dateFromValue = dateFrom.Date;
        }

        /// <summary>
        /// Выбор даты конец
        /// </summary>
        private void onDateToSelected(object sender, DateChangedEventArgs e)
        {
            _dateToValue = dateTo.Date;
        }

        /// <summary>
        /// При смене статуса
        /// </summary>
        private void statusChanged(DocumentFilter.StatusItem status)
        {
            _statusValue = status;
            // Active resets the dates to the marker pair and locks the pickers. Done takes the
            // dates currently shown.
            if (status == DocumentFilter.StatusItem.Active)
            {
                _dateFromValue = new DateTime(1970, 1, 2);
                _dateToValue = DateTime.MinValue;
                dateFrom.IsEnabled = dateTo.IsEnabled = false;
            }
            else
            {
                _dateFromValue = dateFrom.Date;
                _dateToValue = dateTo.Date;
                dateFrom.IsEnabled = dateTo.IsEnabled = true;
            }
        }

        /// <summary>
        /// Обновить фильтр
        /// </summary>
        private void updateFilter()
        {
            var filter = DocumentFilter.GetInstance();
            var isDateValid = filter.DateFrom != _dateFromValue || filter.DateTo != _dateToValue;
            // Dates count only when the stored status is Done. For example, if the status stays
            // Done and only the start date changes, isDateValid is true, so the filter is written
            // and a reload is sent. Staying Active sends nothing.
            if (filter.Status != _statusValue || (filter.Status == DocumentFilter.StatusItem.Done && isDateValid))
            {
                filter.Status = _statusValue;
                filter.DateFrom = _dateFromValue;
                filter.DateTo = _dateToValue;

                // Broadcast so that subscribers reload with the new filter.
                MessagingCenter.Send(ApplicationBase.Current, "ReloadFoldersAction");
            }
        }

        /// <summary>
        /// Нажатие аппаратной кнопки назад
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            updateFilter();
            // updateFilter runs first; the base result decides whether the back press is handled.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Закрыть фильтр
        /// </summary>
        private void onCloseFilter(object sender, EventArgs e)
        {
            // A background click applies the pending changes the same way as the back button.
            updateFilter();
        }
    }
}
