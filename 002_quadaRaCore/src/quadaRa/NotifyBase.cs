/*
 * Keeps property values in a store keyed by name, so derived classes implement properties by
 * calling Get and Set, which use the calling member's name as the key. The constructor seeds one
 * entry per runtime property of the actual derived type, and Set raises PropertyChanged only when
 * the stored value changes.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace quadaRa
{
    public class NotifyBase : INotifyPropertyChanged
    {
        #region Construct
        public NotifyBase()
        {
            //load all properties initialized to default
            foreach (var p in this.GetType().GetRuntimeProperties().Select(p =>
                    new KeyValuePair<string, Type>(p.Name, p.PropertyType)))
            {
                // Value types get their default instance and reference types get null, so an int
                // property starts at 0 and a string at null.
                _properties.Add(p.Key, p.Value.GetTypeInfo().IsValueType ? Activator.CreateInstance(p.Value) : null);
            }
        }
        #endregion
        #region INotifyPropertyChanged
        //property change event
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Properties
        //dynamic properties store
        private IDictionary<string, object> _properties = new ExpandoObject();
        #endregion
        #region Getters and Setters
        protected IDictionary<string, object> GetProperties()
        {
            return _properties;
        }
        protected dynamic Get([CallerMemberName]string propertyName = "")
        {
            return _properties[propertyName];
        }
        protected void Set(object value, [CallerMemberName]string propertyName = "")
        {
            // This read expects the constructor to have already added an entry for this name.
            dynamic currentValue = _properties[propertyName];

            // Setting an int property from 0 to 0 stores nothing and raises no event.
            if (!Equals(currentValue, value))
            {
                _properties[propertyName] = value;
                RaisePropertyChanged(propertyName);
            }
        }
        #endregion
        #region Event Methods
        //event for any dynamic property
        protected void RaisePropertyChanged([CallerMemberName]string propertyName = "")
        {
            var e = new PropertyChangedEventArgs(propertyName);
            OnPropertyChanged(this, e);
        }

        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(sender, e);
        }
        #endregion
    }
}
