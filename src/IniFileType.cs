using System;

namespace Swiss
{
	/// <summary>
	/// Kind of IniFile: an ordinary file, or an in-memory one whose unsaved changes Dispose does
	/// not report
	/// </summary>
	public enum IniFileType
	{
		Persistent = 0,
		Transient
	}
}
