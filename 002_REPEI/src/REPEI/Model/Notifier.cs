/*
 * Supplies change notification to derived models. A setter either calls NotifyPropertyChanged,
 * which gets its own name from the compiler, or calls SetProperty to store the value and notify
 * only on a change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace REPEI.Model
{
    /// <summary>
    /// Уведомление об изменении свойств для моделей и моделей представления (экземплярный двойник NotifierStatic).
    /// </summary>
    public class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null,
            Func<T, T, bool> validateValue = null)
        {
            // Returns false without notifying when the value is equal by the default comparer or
            // when the validator rejects it, so onChanged runs only after a real, accepted change.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            if (validateValue != null && !validateValue(backingStore, value))
                return false;

            backingStore = value;

            NotifyPropertyChanged(propertyName);
            onChanged?.Invoke();

            return true;
        }
    }
}
