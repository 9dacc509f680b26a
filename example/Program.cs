using System;

namespace Swiss
{
	/// <summary>
	/// Counts its own runs in the ini file named on the command line (none: AppIni in AppData)
	/// </summary>
	class Program
	{
		static void Main( string[] args )
		{
			string name = args.Length > 0 ? args[ 0 ] : "";
			using( IniFile ini = new IniFile( name ) )
			{
				int runs = ini.Read<int>( "Example", "Runs", 0 );
				ini.Write<int>( "Example", "Runs", runs + 1, "times this example has run" );
				ini.Write<DateTime>( "Example", "LastRun", DateTime.Now );
				ini.UpdateFile();
				Console.WriteLine( ini.FileName );
				Console.WriteLine( ini.Text );
			}
		}
	}
}
