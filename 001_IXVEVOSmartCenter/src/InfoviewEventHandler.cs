using System;

namespace ixvevo.SmartCenter
{
  /// <summary>
  /// Event data naming the changed value, "Process" or "MainWindowHandle", together with that
  /// value. Receivers compare the name without regard to case.
  /// </summary>
  public sealed class InfoviewEventHandler : EventArgs
  {
    readonly string _property;

    /// <summary>
    /// Initializes a new instance of the <see cref="InfoviewEventHandler"/> class.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <param name="value">The value.</param>
    public InfoviewEventHandler(string property, object value)
    {
      _property = property;
      objectValue = value;
    }

    /// <summary>
    /// Gets or sets the object value.
    /// </summary>
    /// <value>The object value.</value>
    public object objectValue { get; set; }

    /// <summary>
    /// Gets the property.
    /// </summary>
    /// <value>The property.</value>
    public string Property
    {
      get { return _property; }
    }
  }
}
