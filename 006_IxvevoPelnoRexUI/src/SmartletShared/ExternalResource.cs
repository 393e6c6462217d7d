using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace Ixvevo.PelnoRex.SmartletShared
{
    /// <summary>
    /// The resource file of a smartlet: values, file references, that are set on named elements
    /// of the smartlet's XAML after it is loaded. In the file each entry is an XamlElement element
    /// with Target and Property attributes and the value as its text; a loaded value is a Uri.
    /// </summary>
    public class ExternalResource : List<XamlElement>
    {
        private const string RootName = "ExternalResource";
        private const string ElementName = "XamlElement";
        private const string TargetName = "Target";
        private const string PropertyName = "Property";

        /// <summary>
        /// The first entry for the named target, or null.
        /// </summary>
        public XamlElement this[string target]
        {
            get { return this.FirstOrDefault(element => string.Equals(element.Target, target, StringComparison.Ordinal)); }
        }

        /// <summary>
        /// Reads a resource file; null when there is no such file.
        /// </summary>
        public static ExternalResource Load(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }

            XDocument document;
            using (Stream stream = File.OpenRead(fileName))
            {
                document = XDocument.Load(stream);
            }
            var resource = new ExternalResource();
            foreach (XElement element in document.Root.Elements(ElementName))
            {
                resource.Add(new XamlElement((string)element.Attribute(TargetName),
                                             (string)element.Attribute(PropertyName),
                                             new Uri(element.Value, UriKind.RelativeOrAbsolute)));
            }
            return resource;
        }

        internal void Save(string fileName)
        {
            new XDocument(new XElement(RootName,
                                       this.Select(element => new XElement(ElementName,
                                                                           new XAttribute(TargetName, element.Target),
                                                                           new XAttribute(PropertyName, element.Property),
                                                                           XamlElement.ToText(element.Value)))))
                .Save(fileName);
        }
    }

    /// <summary>
    /// One value of a smartlet's resource file: Property of the element named Target is set to
    /// Value.
    /// </summary>
    public class XamlElement
    {
        public XamlElement(string target, string property, object value)
        {
            Target = target;
            Property = property;
            Value = value;
        }

        public string Target { get; private set; }

        public string Property { get; private set; }

        public object Value { get; set; }

        /// <summary>
        /// Sets the value on the element of that name in the given element's name scope, converted
        /// to the property's type. A target or property that does not exist is left alone.
        /// </summary>
        public void Update(FrameworkElement element)
        {
            object target = element.FindName(Target);
            var property = target == null ? null : target.GetType().GetProperty(Property);
            if (property == null || !property.CanWrite)
            {
                return;
            }

            object value = Value;
            if (value != null && !property.PropertyType.IsInstanceOfType(value))
            {
                value = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(ToText(value));
            }
            property.SetValue(target, value, null);
        }

        internal static string ToText(object value)
        {
            var uri = value as Uri;
            return uri != null ? uri.OriginalString : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
