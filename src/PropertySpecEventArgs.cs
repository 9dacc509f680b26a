using System;

namespace Swiss
{
	/// <summary>
	/// A PropertySpec and the value that was set for it
	/// </summary>
	public class PropertySpecEventArgs : EventArgs
	{
		public PropertySpecEventArgs( PropertySpec property, object value )
		{
			Property = property;
			Value    = value;
		}

		public PropertySpec Property { get; private set; }

		public object Value { get; private set; }
	}

	public delegate void PropertySpecEventHandler( object sender, PropertySpecEventArgs e );
}
