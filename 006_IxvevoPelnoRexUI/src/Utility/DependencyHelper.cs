using System;
using System.Windows;
using System.Reflection;

namespace Ixvevo.PelnoRex.UI.Utility
{
    public static class DependencyHelper
    {
		public static DependencyProperty GetDependencyProperty(Type type, string propertyName)
		{
			DependencyProperty dependencyProperty = null;

			if (type != null)
			{
				FieldInfo fieldInfo = LookForFieldInfo(type, propertyName);

				if (fieldInfo != null)
				{
					// The field is static, so no instance is passed. A matching field that is not
					// a DependencyProperty yields null.
					dependencyProperty = fieldInfo.GetValue(null) as DependencyProperty;
				}
			}

			return dependencyProperty;
		}

		/// <summary>
		/// Walks up the base-type chain looking for a public static field named propertyName +
		/// "Property", so "Width" finds "WidthProperty". The search stops at DependencyObject or
		/// when BaseType is null.
		/// </summary>
		private static FieldInfo LookForFieldInfo(Type type, string propertyName)
		{
			FieldInfo fieldInfo = null;

			if (type != null && type != typeof(DependencyObject))
			{

                fieldInfo = type.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static);

                if (fieldInfo == null)
                {
                    Type parentType = type.BaseType;
                    fieldInfo = LookForFieldInfo(parentType, propertyName);
                }
			}

			return fieldInfo;
		}

		public static DependencyProperty GetDependencyProperty(this DependencyObject o, string propertyName)
		{
			DependencyProperty dependencyProperty = null;

			if (o != null)
			{
				dependencyProperty = GetDependencyProperty(o.GetType(), propertyName);
			}

			return dependencyProperty;
		}
	}
}
