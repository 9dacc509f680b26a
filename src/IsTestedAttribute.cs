using System;

namespace Swiss
{
	/// <summary>
	/// <para>Indicates that a type or member has been tested.</para>
	/// </summary>
	/// <remarks>
	/// <para>
	/// <see cref="IsTestedAttribute" /> is an attribute placed on top of a class member.
	/// Its purpose is to serve as a status to indicate that the member has been tested.
	/// Associated code works with these attributes to test attribute inclusion on methods and properties and provide test status.
	/// </para>
	/// </remarks>
	internal class IsTestedAttribute : Attribute
	{
		#region public override String ToString()
		/// <summary>
		/// Override to provide IsTestedAttribute name data
		/// </summary>
		/// <returns>IsTestedAttribute name</returns>
		public override String ToString()
		{
			// TestStatus detects the attribute by its type through IsMemberTested. This text only
			// shows where the attribute itself is turned into a string.
			return "Tested";
		}
		#endregion
	}
}
