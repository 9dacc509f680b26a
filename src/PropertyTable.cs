using System;
using System.Collections;
using System.ComponentModel;

namespace Swiss
{
	/// <summary>
	/// A table of values described by PropertySpecs, shown and edited by a PropertyGrid as if each
	/// spec were a property of its own
	/// </summary>
	public class PropertyTable : ICustomTypeDescriptor
	{
		/// <summary>
		/// Shows one PropertySpec to a PropertyGrid and keeps its value in the table
		/// </summary>
		private class PropertySpecDescriptor : PropertyDescriptor
		{
			public PropertySpecDescriptor( PropertySpec aSpec )
				: base( aSpec.Key, null )
			{
				fSpec = aSpec;
			}

			public override string DisplayName { get { return fSpec.Name; } }

			public override string Category { get { return fSpec.Category; } }

			public override string Description { get { return fSpec.Description; } }

			public override Type ComponentType { get { return typeof( PropertyTable ); } }

			public override bool IsReadOnly { get { return false; } }

			public override Type PropertyType { get { return fSpec.PropertyType; } }

			public override bool CanResetValue( object component )
			{
				return false;
			}

			public override void ResetValue( object component )
			{
			}

			public override bool ShouldSerializeValue( object component )
			{
				return false;
			}

			public override object GetValue( object component )
			{
				return ( ( PropertyTable ) component )[ fSpec.Key ];
			}

			/// <summary>
			/// Stores the value, then raises the table's SetValue
			/// </summary>
			public override void SetValue( object component, object value )
			{
				PropertyTable table = ( PropertyTable ) component;
				table[ fSpec.Key ] = value;
				if( table.SetValue != null )
				{
					table.SetValue( table, new PropertySpecEventArgs( fSpec, value ) );
				}
			}

			private PropertySpec fSpec;
		}

		/// <summary>
		/// Raised when a value is set through a property of the table
		/// </summary>
		public event PropertySpecEventHandler SetValue;

		public PropertySpecCollection Properties
		{
			get { return fProperties; }
		}

		/// <summary>
		/// The value stored under a PropertySpec's Key
		/// </summary>
		/// <param name="aKey"></param>
		public object this[ string aKey ]
		{
			get { return fValues[ aKey ]; }
			set { fValues[ aKey ] = value; }
		}

		#region ICustomTypeDescriptor
		public PropertyDescriptorCollection GetProperties( Attribute[] attributes )
		{
			PropertyDescriptorCollection properties = new PropertyDescriptorCollection( null );
			foreach( PropertySpec spec in fProperties )
			{
				properties.Add( new PropertySpecDescriptor( spec ) );
			}
			return properties;
		}

		public PropertyDescriptorCollection GetProperties()
		{
			return GetProperties( null );
		}

		public AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes( this, true );
		}

		public string GetClassName()
		{
			return TypeDescriptor.GetClassName( this, true );
		}

		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName( this, true );
		}

		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter( this, true );
		}

		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent( this, true );
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty( this, true );
		}

		public object GetEditor( Type editorBaseType )
		{
			return TypeDescriptor.GetEditor( this, editorBaseType, true );
		}

		public EventDescriptorCollection GetEvents( Attribute[] attributes )
		{
			return TypeDescriptor.GetEvents( this, attributes, true );
		}

		public EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents( this, true );
		}

		public object GetPropertyOwner( PropertyDescriptor pd )
		{
			return this;
		}
		#endregion

		private PropertySpecCollection fProperties = new PropertySpecCollection();
		private Hashtable fValues = new Hashtable();
	}
}
