using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Data;
using System.Diagnostics;

namespace Ixvevo.PelnoRex.UI.Utility
{
	public static class Extensions
	{
		#region IsIn Extensions
		/// <summary>
		/// Checks to see if a given value exists in a collection.
		///
		/// USAGE: 
		///     
		///     // check to see if 'value' equals 1, 2 or 3
		///     bool isIn = value.IsIn(1, 2, 3);
		///     if(isIn)
		///         // true
		///     else
		///         // false
		///     
		///     // alternatively
		///     if(value.IsIn(1, 3, 4, 6, 7))
		///         // true
		///     else
		///         // false
		///     
		///     In the above example, the 'value' is an integer
		///     but the 'value.IsIn()' method will work on any 
		///     object type.  It must contain a valid Equals( object ) method
		///     that returns the expected value.
		///     
		/// </summary>
		/// <typeparam name="T">The Object Type of the value you're examining</typeparam>
		/// <param name="value">The value you're wanting to check for</param>
		/// <param name="checkList">The array collection of values to check against.</param>
		/// <returns>True or false</returns>
		public static bool IsIn<T>( this T value, params T[] checkList )
		{
			// With a null or empty checkList, the result is true only when value equals
			// default(T), for example 0 for int or null for a reference type. Equals is called on
			// each entry, so a null entry throws for reference types.
			bool isIn = false;
			bool isNullOrEmpty = ( ( checkList == null ) || ( checkList.Length <= 0 ) );

			if( isNullOrEmpty )
			{
				if( object.Equals( value, default(T) ) )
				{
					isIn = true;
					return isIn;
				}
			}

			if( !isNullOrEmpty )
			{
				foreach( T subValue in checkList )
				{
					if( subValue.Equals( value ) )
					{
						isIn = true;
						break;
					}
				}
			}

			return isIn;
		}

		/// <summary>
		/// Checks to see if a given string value exists in a collection to the StringComparision type.
		/// </summary>
		/// <param name="value">The string you're wanting to check for</param>
		/// <param name="comparison">The type of comparison to make.</param>
		/// <param name="checkList">The array collection of values to check against.</param>
		/// <returns>True or false</returns>
		public static bool IsIn( this string value, StringComparison comparison, params string[] checkList )
		{
			bool isIn = false;
			bool isNullOrEmpty = ( ( checkList == null ) || ( checkList.Length <= 0 ) );

			// With no list, the result is true only for a null value, and an empty string gives
			// false. A null entry in checkList throws.
			if( isNullOrEmpty && value == null )
			{
				isIn = true;
				return isIn;
			}

			if( !isNullOrEmpty )
			{
				foreach( string subValue in checkList )
				{
					if( subValue.Equals( value, comparison ) )
					{
						isIn = true;
						break;
					}
				}
			}

			return isIn;
		}
		#endregion IsIn Extensions

		#region Value Extensions
		/// <summary>
		/// An alternative to a minValue >= myValue >= maxValue type of evaluation.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="startValue">The start value.</param>
		/// <param name="endValue">The end value.</param>
		/// <returns></returns>
		public static bool IsValueBetween( this int value, int startValue, int endValue )
		{
			// Both bounds are inclusive, so 5.IsValueBetween(1, 5) is true. When startValue >
			// endValue the result is always false.
			bool isInRange = ( ( value >= startValue ) && ( value <= endValue ) );
			return isInRange;
		}

		/// <summary>
		/// Checks to see if the double is close to another double value.  
		///
		/// This is better than a direct double evaluation.
		/// </summary>
		/// <param name="value1">The value1.</param>
		/// <param name="value2">The value2.</param>
		/// <returns></returns>
		public static bool IsCloseTo( this double value1, double value2 )
		{
			// Checking exact equality first also covers matching infinities, whose difference
			// would be NaN.
			if( value1 == value2 )
				return true;
			// The tolerance is (|a| + |b| + 10) times double epsilon. For 1.0 and 1.0 + 1e-15 it
			// is about 2.66e-15, so they count as close. Near zero the tolerance is about 2.2e-15.
			double eps = ( Math.Abs( value1 ) + Math.Abs( value2 ) + 10.0 ) * 2.2204460492503131E-16;
			double delta = value1 - value2;
			return ( ( ( -eps < delta ) && ( eps > delta ) ) );
		}

		/// <summary>
		/// Determines whether [is close to] the specified point2.
		/// </summary>
		/// <param name="point1">The point1.</param>
		/// <param name="point2">The point2.</param>
		/// <returns>
		///   <c>true</c> if [is close to] the specified point2; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsCloseTo( this Point point1, Point point2 )
		{
			if( point1.Equals( point2 ) )
				return true;

			// Both axis distances must be strictly below the system drag thresholds. With
			// thresholds of 4, a move of (3,3) is close and (4,0) is not.
			return ( Math.Abs( point1.X - point2.X ) < SystemParameters.MinimumHorizontalDragDistance ) &&
					Math.Abs( point1.Y - point2.Y ) < SystemParameters.MinimumVerticalDragDistance;
		}
		#endregion Value Extensions

		#region DependencyObject Extensions
		public static Binding GetBinding( this DependencyObject element, string bindingPath, object source )
		{
			return element.GetBinding( bindingPath, source, ( IValueConverter )null );
		}

		public static Binding GetBinding( this DependencyObject element, string bindingPath, object source, object fallbackValue )
		{
			return element.GetBinding( bindingPath, source, ( IValueConverter )null, fallbackValue );
		}

		public static Binding GetBinding( this DependencyObject element, string bindingPath, object source, IValueConverter converter )
		{
			// UnsetValue as the fallback means no fallback value is applied.
			return element.GetBinding( bindingPath, source, converter, DependencyProperty.UnsetValue );
		}

		public static Binding GetBinding( this DependencyObject element, string bindingPath, object source, IValueConverter converter, object fallbackValue )
		{
			// The mode is always OneWay. The result is null when the Binding constructor throws
			// InvalidOperationException, so callers must check for null.
			Binding result = null;

			try
			{
				result = new Binding( bindingPath )
				{
					Source = source,
					Mode = BindingMode.OneWay,
					Converter = converter,
					FallbackValue = fallbackValue
				};
			}
			catch( InvalidOperationException )
			{ }

			return result;
		}
		#endregion DependencyObject Extensions

		#region INotifyPropertyChanged Extensions
		public static void Notify<T>( this PropertyChangedEventHandler handler, ref T field, T value, object sender, string propertyName )
		{
			// The field is assigned and the event raised only when object.Equals reports a change.
			// The field is written first, so handlers read the new value.
			if( object.Equals( value, field ) ) return;

			field = value;
			handler.Notify( sender, propertyName );
		}

		public static void Notify( this PropertyChangedEventHandler handler, object sender, string propertyName )
		{
			// A null handler means there are no subscribers, and nothing is raised.
			if( handler != null )
				handler.Invoke( sender, new PropertyChangedEventArgs( propertyName ) );
		}

		/// <summary>
		/// Check that the property we're trying to notify on exists.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="propertyName">Name of the property.</param>
		[Conditional( "DEBUG" )]
		private static void VerifyProperty( object sender, string propertyName )
		{
			if( sender == null )
				return;

			var senderType = sender.GetType();
			var property = senderType.GetProperty( propertyName );
			if( property == null )
				throw new ArgumentException( string.Format( "{0} is not a public property of {1}", propertyName, senderType.FullName ) );
		}
		#endregion INotifyPropertyChanged Extensions

		#region Visual Extensions
		/// <summary>
		/// Trys the find parent without cast.  If the types are equal, it will return it...
		/// but won't throw if it doesn't match.
		/// </summary>
		/// <typeparam name="T">The Generic Type</typeparam>
		/// <param name="element">The element.</param>
		/// <returns></returns>
		public static DependencyObject TryFindParentWithoutCast<T>( this DependencyObject element )
		{
			// The search starts at the parent, so element itself is never returned. T is
			// unconstrained and may be an interface. Returns null at the root.
			DependencyObject parent = VisualTreeHelper.GetParent( element );
			if( parent == null )
				return null;

			if( parent is T )
				return parent;
			return TryFindParentWithoutCast<T>( parent );
		}

		/// <summary>
		/// Tries the out parent.  This method should be used where you have no access to the parent element,
		/// but you need access to something that is contained within the parent.
		/// Particularly good for things in ControlTemplates when another item is being manipulated.
		/// </summary>
		/// <typeparam name="T">The Generic Type</typeparam>
		/// <param name="element">The element.</param>
		/// <returns></returns>
		public static T TryFindParent<T>( this DependencyObject element ) where T : DependencyObject
		{
			// The search starts at the parent, so element itself is never returned. element must
			// be a Visual or Visual3D, as VisualTreeHelper requires.
			DependencyObject parent = VisualTreeHelper.GetParent( element );

			if( parent == null )
				return default( T );

			T returnValue = parent as T;
			if( returnValue != null )
				return returnValue;

			//If we did not return it, then we need to go up a level and try again.
			return TryFindParent<T>( parent );
		}

		/// <summary>
		/// Tries to find the first parent with the specified name
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public static FrameworkElement TryFindParent( this DependencyObject element, string name )
		{
			// element itself is checked first. Each element on the way up is cast to
			// FrameworkElement, so a non-FrameworkElement ancestor throws before a match above it
			// is reached.
			if( ( ( FrameworkElement )element ).Name == name )
				return ( FrameworkElement )element;
			return VisualTreeHelper.GetParent( element ) != null ? TryFindParent( VisualTreeHelper.GetParent( element ), name ) : null;
		}

		/// <summary>
		/// Tries to find the first child with the specified name
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public static FrameworkElement TryFindChild( this DependencyObject element, string name )
		{
			// Children are searched depth-first in child order, so named elements on every branch
			// are found. Visuals that are not FrameworkElements are searched through but never match.
			var frameworkElement = element as FrameworkElement;
			if( frameworkElement != null && frameworkElement.Name == name )
				return frameworkElement;
			for( int i = 0; i < VisualTreeHelper.GetChildrenCount( element ); i++ )
			{
				var found = TryFindChild( VisualTreeHelper.GetChild( element, i ), name );
				if( found != null )
					return found;
			}
			return null;
		}

		public static T TryFindFirstChild<T>( this DependencyObject element ) where T : DependencyObject
		{
			// Depth-first, pre-order search that includes element itself, returning the first
			// match in child order.
			if( element is T )
				return ( T )element;
			
			int count = VisualTreeHelper.GetChildrenCount( element );
			if( count > 0 )
			{
				for( int i = 0; i < count; i++ )
				{
					DependencyObject child = VisualTreeHelper.GetChild( element, i );
					var grandChild = child.TryFindFirstChild<T>();
					if( grandChild != null )
						return grandChild;
				}
			}
			return default( T );
		}

		public delegate Point GetPositionDelegate( IInputElement element );

		public static int GetIndexOfItemAtPoint( this ItemsControl listbox, GetPositionDelegate getPosition )
		{
			// Returns the index of the item under the position. With items but no hit it returns
			// Items.Count, and with no items it returns -1. Containers must be ListBoxItems, and
			// items without a generated container are skipped, because ContainerFromIndex returns
			// null for them.
			int returnValue = -1;
			bool isAtEnd = false;
			for( int i = 0; i < listbox.Items.Count; i++ )
			{
				isAtEnd = true;
				var item = ( ListBoxItem )listbox.ItemContainerGenerator.ContainerFromIndex( i );
				if( item != null && item.IsMouseOverTarget( getPosition ) )
				{
					returnValue = i;
					isAtEnd = false;
					break;
				}
			}
			if( isAtEnd )
				returnValue = listbox.Items.Count;

			return returnValue;
		}


		public static bool IsMouseOverTarget( this Visual target, GetPositionDelegate getPosition )
		{
			// Descendant bounds are in the target's own coordinates. getPosition receives the
			// target, so the point is in that same space.
			Rect bounds = VisualTreeHelper.GetDescendantBounds( target );
			Point mousePos = getPosition( ( IInputElement )target );
			return bounds.Contains( mousePos );
		}
		#endregion

		#region System.Object Extensions
		/// <summary>
		/// Nice and simple way to time pieces of code.
		///
		/// TimeSpan timeItTookToRun = ( () => { ...do something... } ).TimeIt();
		/// </summary>
		/// <param name="action">The action.</param>
		/// <returns></returns>
		public static TimeSpan TimeIt( this Action action )
		{
			// If action throws, the exception propagates and no time is returned.
			var start = DateTime.Now;
			action();
			return DateTime.Now - start;
		}
		#endregion System.Object Extensions

		#region Enum Extensions
		/// <summary>
		/// Checks to see if a flag is set in a given EnumValue.
		/// </summary>
		/// <typeparam name="T">The flags Enum type</typeparam>
		/// <param name="bitFlag">The bit flag.</param>
		/// <param name="whichFlag">The which flag.</param>
		/// <returns>True or false</returns>
		public static bool HasFlag<T>( this T bitFlag, T whichFlag ) where T : struct, IConvertible
		{
			// True when any bit of whichFlag is set, not all of them. For example, 0b0110 with
			// 0b0011 gives true, and a zero whichFlag always gives false.
			UInt64 value = bitFlag.ToUInt64( null );
			UInt64 checkValue = whichFlag.ToUInt64( null );

			return ( ( value & checkValue ) != 0 );
		}
		#endregion Enum Extensions

		public static bool IsNullable( this Type theType )
		{
			// True for Nullable<> in closed or open form, so typeof(int?) gives true and
			// typeof(string) gives false.
			return ( theType.IsGenericType &&
					theType.GetGenericTypeDefinition().Equals( typeof( Nullable<> ) ) );
		}
	}
}
