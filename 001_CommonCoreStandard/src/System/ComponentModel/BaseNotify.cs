/*
 * Gives property-change notification that is not tied to a view model, and runs per-property
 * callbacks whenever a change is raised. The constructor hooks the private handler onto
 * PropertyChanged, so every raise, through either SetPropertyChanged overload, looks up callbacks
 * in _actions by property name. ClearEvents, which Dispose also calls, empties that table and
 * detaches every subscriber.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace System.ComponentModel
{
    /// <summary>
    ///     INotifyPropertyChanged не привязаные к ViewModel
    /// </summary>
    public partial class BaseNotify : INotifyPropertyChanged, IDisposable
    {
        #region Переменные

        /// <summary>
        /// Callbacks keyed by property name; when that name is raised, each list runs in order.
        /// </summary>
        private readonly Dictionary<string, List<Action>> _actions = new Dictionary<string, List<Action>>();

        #endregion

        #region Кон-тор

        public BaseNotify()
        {
            // Subscribed here first, so these callbacks run before handlers attached later.
            PropertyChanged += onPropertyChanged;
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        ///     Событие оповещения подписавшихся объектов об изменении
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Публичные методы

        public virtual void Dispose()
        {
            ClearEvents();
        }

        /// <summary>
        ///     Вызов INotifyPropertyChanged.OnPropertyChanged с проверкой изменения
        /// </summary>
        /// <typeparam name="T">Тип свойства</typeparam>
        /// <param name="propertyName">Имя метода</param>
        /// <param name="currentValue">Старое значение свойства</param>
        /// <param name="newValue">Новое значение свойства</param>
        public bool SetPropertyChanged<T>(ref T currentValue, T newValue, [CallerMemberName]string propertyName = "")
        {
            // Hands the current handler chain and this instance, as sender, to SetProperty and
            // returns its result.
            return SetProperty(PropertyChanged, this, ref currentValue, newValue, propertyName);
        }


        /// <summary>
        ///     Вызов INotifyPropertyChanged.OnPropertyChanged
        /// </summary>
        /// <param name="propertyName">Имя метода</param>
        public void SetPropertyChanged(string propertyName)
        {
            // Raises without comparing values; when there are no subscribers, nothing happens.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void onPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            List<Action> action;
            // A null name, which by convention means all properties changed, is skipped, as is a
            // name with no registered list.
            if (propertyChangedEventArgs.PropertyName == null || !_actions.TryGetValue(propertyChangedEventArgs.PropertyName, out action))
            {
                return;
            }

            foreach (var item in action)
            {
                item();
            }
        }

        public void ClearEvents()
        {
            _actions.Clear();

            if (PropertyChanged == null)
            {
                return;
            }

            // Removes each delegate, including this class's own onPropertyChanged, so after this
            // call callbacks no longer fire even if new ones are later added to _actions.
            foreach (var item in PropertyChanged.GetInvocationList())
            {
                PropertyChanged -= (PropertyChangedEventHandler)item;
            }
        }

        #endregion
    }
}
