using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace Ixvevo.PelnoRex.UI.Model.Messages
{
    /// <summary>
    /// An alert message is a notification typically offering the user
    /// a short opportunity to perform some action.
    /// </summary>
    public class AlertMessage : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the full name of the instance of a smartlet to which
        /// this alert message belongs.
        /// </summary>
        public String FullName { get; set; }

        /// <summary>
        /// Gets or sets the title of the alert message, eg "Update Available!"
        /// </summary>
        public String Title { get; set; }

        /// <summary>
        /// Gets or sets the content of the alert message, eg "Click Wifi to install ..."
        /// </summary>
        public String Content { get; set; }

        /// <summary>
        /// Gets or sets the icon, eg a little "i" icon.
        /// </summary>
        public BitmapImage Icon { get; set; }

        /// <summary>
        /// Gets or sets the icon via a path.
        /// </summary>
        public StreamGeometry IconPath { get; set; }

        /// <summary>
        /// Gets or sets the priority of this message.
        /// </summary>
        public AlertPriority Priority { get; set; }

        /// <summary>
        /// Gets a unique guid for this message.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets or sets the alert action, which identifies the facility for which
        /// content should be launched (when the user clicks on the alert message).
        /// </summary>
        public TsAction AlertAction { get; set; }

        /// <summary>
        /// Unset, this is DateTime.MinValue.
        /// </summary>
        public DateTime Expiration { get; set; }

        /// <summary>
        /// Title and Content start empty rather than null, and Id is a new guid assigned only by
        /// this constructor.
        /// </summary>
        public AlertMessage()
        {
            Id = Guid.NewGuid();
            Title = String.Empty;
            Content = String.Empty;
            Priority = AlertPriority.Low;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// Generates a full hash code for this <see cref="AlertMessage"/>.
        /// </summary>
        public override int GetHashCode()
        {
            // Every field hashed here is also compared in Equals, so equal messages always hash
            // alike. The fields are mutable, so changing one while the message sits in a hash set
            // or dictionary key breaks lookup.
            return (FullName == null ? 0 : FullName.GetHashCode()) ^ Expiration.GetHashCode() ^ Expiration.GetHashCode() ^
                (Icon == null ? 0 : Icon.GetHashCode()) ^ (Title == null ? 0 : Title.GetHashCode()) ^
                (Content == null ? 0 : Content.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            // The exact type check keeps a subclass instance from equalling a base instance, so
            // Equals stays symmetric.
            if (obj == null || GetType() != obj.GetType())
                return false;

            var o = (AlertMessage)obj;
            // Equality is by content: Id, IconPath and AlertAction are ignored. Strings compare by
            // value, and Icon by reference.
            return FullName == o.FullName &&
                Expiration == o.Expiration &&
                Icon == o.Icon &&
                Title == o.Title &&
                Content == o.Content &&
                Priority == o.Priority;
        }
    }
}
