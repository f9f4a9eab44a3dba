using System.Collections.Generic;

namespace System.ComponentModel
{
    public partial class BaseNotify
    {
        /// <summary>
        /// Stores newValue and raises PropertyChanged through handler; false, with nothing raised, when the value is unchanged.
        /// </summary>
        public static bool SetProperty<T>(PropertyChangedEventHandler handler, object sender, ref T currentValue, T newValue, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(currentValue, newValue))
            {
                return false;
            }

            currentValue = newValue;
            handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
