/*
 * Adds a Data value to PropertyChangedEventArgs, so listeners of AppManagementSetting get the new
 * value with the property name; the value is null on an Icon change.
 */
using System;
using System.ComponentModel;

namespace ixvevo.SmartCenter.AppManagement
{
    /// <summary>
    /// AmsPropertyChangedEventArgs - modified PropertyChangedEventArgs
    /// </summary>
    public class AmsPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public AmsPropertyChangedEventArgs(string propertyName, Object data)
            : base(propertyName)
        {
            Data = data;
        }

        public Object Data { get; set; }
    }
}
