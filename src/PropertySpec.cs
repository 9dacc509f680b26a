using System;

namespace Swiss
{
	/// <summary>
	/// One property of a PropertyTable: its name, type, category and description
	/// </summary>
	public class PropertySpec
	{
		public PropertySpec( string name, Type type, string category, string description )
		{
			Name         = name;
			PropertyType = type;
			Category     = category;
			Description  = description;
		}

		public string Name { get; private set; }

		public Type PropertyType { get; private set; }

		public string Category { get; private set; }

		public string Description { get; private set; }

		/// <summary>
		/// Names the value within its table. Category and name together, so that one name in two
		/// categories keeps two values; neither holds a line break.
		/// </summary>
		public string Key
		{
			get { return Category + "\n" + Name; }
		}
	}
}
