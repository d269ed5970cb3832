/*
 * Change notification for static properties: one shared static PropertyChanged event, and a
 * SetProperty helper that assigns a backing field only when the value differs and passes
 * validation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace REPEI.Model
{
    public class NotifierStatic
    {
        /// <summary>
        /// Starts with an empty delegate, so the event always has at least one handler.
        /// </summary>
        [field: NonSerialized]
        public static event PropertyChangedEventHandler PropertyChanged
            = delegate { };

        protected static void NotifyPropertyChanged(
            [CallerMemberName] String propName = null)
        {
            // GetCurrentMethod here is this method itself, so the sender is always the
            // NotifierStatic type, even when a derived class raises the change.
            var declaringType = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType;
            PropertyChanged?.Invoke(declaringType,
                new PropertyChangedEventArgs(propName));
        }

        public static bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null,
            Func<T, T, bool> validateValue = null)
        {
            // Returns false with nothing changed for an equal or rejected value. Otherwise it
            // assigns, notifies, then runs onChanged, and returns true.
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
