using System;
using System.Collections;

namespace Swiss
{
	/// <summary>
	/// The PropertySpecs of a PropertyTable
	/// </summary>
	public class PropertySpecCollection : CollectionBase
	{
		/// <summary>
		/// Adds a spec and returns its index
		/// </summary>
		/// <param name="aSpec"></param>
		/// <returns></returns>
		public int Add( PropertySpec aSpec )
		{
			return List.Add( aSpec );
		}

		public PropertySpec this[ int index ]
		{
			get
			{
				return ( PropertySpec ) List[ index ];
			}
		}
	}
}
