/*
 * Holds one ini file line as section, key, value and comment strings, trimmed on construction;
 * IniFile finds lines by section and key, ignoring case.
 */
using System;


namespace Swiss
{
	/// <summary>
	/// A Single Line of an IniFile
	/// </summary>
	public class IniFileLine
	{
		public IniFileLine(string aSection, string aKey, string aValue, string aComment)
		{
			Section = aSection.Trim();
			Key     = aKey.Trim();
			// A null value stays null, which IniFile writes as a key-only line without '='.
			Value   = string.IsNullOrEmpty(aValue)?aValue:aValue.Trim();
			Comment = aComment.Trim();
		}
		public IniFileLine(string aSection, string aKey, object aValue, string aComment) : this(aSection, aKey, aValue.ToString(), aComment)
		{
        }
		public string Comment
		{
			get
			{return this.sComment;}
			set
			{this.sComment = value;}
		}
		public string Key
		{
			get
			{return this.sKey;}
			set
			{this.sKey = value;}
		}
		public string Section
		{
			get
			{return this.sSection;}
			set
			{this.sSection = value;}
		}
		public string Value
		{
			get
			{return this.sValue;}
			set
			{this.sValue = value;}
		}
		private string sComment;
		private string sKey;
		private string sSection;
		private string sValue;
	}
}
