/*
 * Carries a property name and an optional value from an info view control; AppManagementSetting
 * relays both unchanged through its own PropertyChanged event.
 */
using System;

namespace ixvevo.SmartCenter.AppManagement
{
    public sealed class InfoviewEventHandler : EventArgs
    {
        public InfoviewEventHandler(string property, object value)
        {
            _property = property;
            objectValue = value;
        }
        public object objectValue { get; set; }

        private readonly string _property;
        public string Property
        {
            get { return _property; }
        }
    }
}
