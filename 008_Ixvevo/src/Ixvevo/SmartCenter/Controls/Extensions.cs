/*
 * Extension helpers for property-change notification: Notify raises a PropertyChanged handler only
 * when it has subscribers, and VerifyProperty uses reflection to check that a name is a public
 * property of the sender.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace ixvevo.SmartCenter.Controls {
    public static class Extensions {
        public static void Notify(this PropertyChangedEventHandler handler, object sender, string propertyName) {
            if (handler != null) {
                handler(sender, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled only into DEBUG
        /// builds. A null sender skips the check.
        /// </summary>
        [Conditional("DEBUG")]
        private static void VerifyProperty(object sender, string propertyName) {
            if (sender == null) {
                return;
            }

            Type type = sender.GetType();
            var member = type.GetProperty(propertyName);
            if (member == null) {
                throw new ArgumentException(String.Format("{0} is not a public property of {1}", propertyName, type.FullName));
            }
        }
    }
}
