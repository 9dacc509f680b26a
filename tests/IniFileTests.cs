/*
 * Tests IniFile from the outside, one fact per job, by feeding it text or files and checking what
 * it reads back, writes and reports. Each test builds its own IniFile, most of them Transient so
 * nothing touches the disk, and the file tests work under a fresh temporary folder that Dispose
 * removes. The asserts fix details that callers see: the column where comments go, line endings,
 * case-insensitive lookup, hex layout and which input falls back to the default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using Xunit;

namespace Swiss
{
	/// <summary>
	/// One test a job of ../shared/JOBS.md, through IniFile as a caller uses it, with the rules
	/// that the job rests on
	/// </summary>
	public class IniFileTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own unique folder and
		/// the file tests cannot collide.
		/// </summary>
		private readonly string fTemp = Path.Combine( Path.GetTempPath(), "swiss-" + Guid.NewGuid().ToString( "N" ) );
		/// <summary>
		/// Text is expected to end each line with the platform newline, even though input text is
		/// given with bare "\n".
		/// </summary>
		private static readonly string NL = Environment.NewLine;

		/// <summary>
		/// xUnit calls this after each test; the folder exists only if a test created a file under
		/// it.
		/// </summary>
		public void Dispose()
		{
			if( Directory.Exists( fTemp ) )
			{
				Directory.Delete( fTemp, true );
			}
		}

		[Fact]
		public void Job1_TextParsesAndBuildsSectionsKeysAndComments()
		{
			IniFile ini = new IniFile( IniFileType.Transient );
			// Covers a comment-only line, spaces around '=', a key with no '=', a blank line and a
			// value that itself holds '='.
			ini.Text = "; demo settings\n[A]\nx = 1 ;one\nflag\n\n[B]\ny=a=b\n";

			Assert.Equal( "1", ini.ReadString( "A", "x", "" ) );
			// A key without '=' reads as null, not as the default.
			Assert.Null( ini.ReadString( "A", "flag", "default" ) );
			// Only the first '=' splits key from value, so "y=a=b" gives "a=b".
			Assert.Equal( "a=b", ini.ReadString( "B", "y", "" ) );
			// With default padding each comment starts at column 72: a comment-only line gets 72
			// spaces, and "x=" plus a value padded to 70 also puts ';' at index 72. The space
			// after ';' is dropped and blank lines are kept.
			Assert.Equal( "".PadRight( 72 ) + ";demo settings" + NL + "[A]" + NL + "x=" + "1".PadRight( 70 ) + ";one" + NL + "flag" + NL + NL + "[B]" + NL + "y=a=b" + NL, ini.Text );

			ini.CommentPadding = 10;
			// The padding applies to the whole "x=1" line, so ';' lands at index 10.
			Assert.Equal( 10, ini.Text.Split( '\n' ).First( l => l.StartsWith( "x=" ) ).IndexOf( ';' ) );
			ini.CommentPadding = 0;
			ini.Text = "[A]\nx=1 ;one\nflag ;f\n";
			// Padding 0 puts the comment straight after the value, for a bare key too.
			Assert.Equal( "[A]" + NL + "x=1;one" + NL + "flag;f" + NL, ini.Text );

			// With IgnoreComment, ';' is part of the value and no comment is kept.
			ini.IgnoreComment = true;
			ini.Text = "[A]\nk=a;b\n";
			Assert.Equal( "a;b", ini.ReadString( "A", "k", "" ) );
			Assert.Equal( "", ini.ReadComment( "A", "k" ) );
		}

		[Fact]
		public void Job2_FilesAreCreatedSavedUpdatedAndRenamed()
		{
			string name = Path.Combine( fTemp, "sub", "a.ini" );
			// A path with a folder is used as given; the constructor creates the missing "sub"
			// folder and an empty file, and a new file is not dirty.
			IniFile ini = new IniFile( name );
			Assert.Equal( name, ini.FileName );
			Assert.True( File.Exists( name ) );
			Assert.False( ini.Dirty );

			ini.WriteString( "A", "x", "1" );
			Assert.True( ini.Dirty );
			ini.UpdateFile();
			Assert.False( ini.Dirty );
			// UpdateFile writes exactly Text and clears Dirty.
			Assert.Equal( ini.Text, File.ReadAllText( name ) );

			string renamed = Path.Combine( fTemp, "b.ini" );
			ini.Rename( renamed );
			Assert.False( File.Exists( name ) );
			Assert.Equal( renamed, ini.FileName );
			// Renaming to the current name must leave the file in place.
			ini.Rename( renamed );
			Assert.True( File.Exists( renamed ) );

			IniFile loaded = new IniFile( IniFileType.Transient );
			loaded.LoadFromFile( renamed );
			Assert.Equal( "1", loaded.ReadString( "A", "x", "" ) );
			// A freshly loaded file is not dirty.
			Assert.False( loaded.Dirty );

			loaded.SaveToFile( Path.Combine( fTemp, "c.ini" ) );
			Assert.Equal( ini.Text, File.ReadAllText( Path.Combine( fTemp, "c.ini" ) ) );
		}

		[Fact]
		public void Job2_NameWithoutFolderLivesInAppData()
		{
			// A unique bare name keeps runs apart; since it lands in the shared AppData folder and
			// not in fTemp, the finally block removes it.
			string name = "swiss-test-" + Guid.NewGuid().ToString( "N" ) + ".ini";
			IniFile ini = new IniFile( name );
			try
			{
				Assert.Equal( Path.Combine( IniFile.AppData, name ), ini.FileName );
				Assert.True( File.Exists( ini.FileName ) );
			}
			finally
			{
				File.Delete( ini.FileName );
			}
		}

		[Fact]
		public void Job3_TypedValuesRoundTrip()
		{
			IniFile ini = new IniFile( IniFileType.Transient );
			DateTime when = new DateTime( 2026, 12, 13, 14, 30, 5 );
			ini.WriteString( "T", "s", "text" );
			ini.WriteInteger( "T", "i", -5 );
			ini.WriteByte( "T", "b", 200 );
			ini.WriteBool( "T", "f", true );
			ini.WriteDouble( "T", "d", 1.5 );
			ini.WriteDate( "T", "date", when );
			ini.WriteTime( "T", "time", when );
			ini.WriteDateTime( "T", "dt", when );

			Assert.Equal( "text", ini.ReadString( "T", "s", "" ) );
			Assert.Equal( -5, ini.ReadInteger( "T", "i", 0 ) );
			// 200 still fits a byte.
			Assert.Equal( 200, ini.ReadByte( "T", "b", 0 ) );
			Assert.True( ini.ReadBool( "T", "f", false ) );
			Assert.Equal( 1.5, ini.ReadDouble( "T", "d", 0 ) );
			// The double is written with the current culture's ToString, so the expected text is
			// built the same way.
			Assert.Contains( "d=" + 1.5.ToString(), ini.Text );
			Assert.Equal( when.Date, ini.ReadDate( "T", "date", DateTime.MinValue ) );
			// ReadTime keeps only the time of day, as ticks counted from DateTime zero.
			Assert.Equal( new DateTime( when.TimeOfDay.Ticks ), ini.ReadTime( "T", "time", DateTime.MinValue ) );
			Assert.Equal( when, ini.ReadDateTime( "T", "dt", DateTime.MinValue ) );

			ini.Write<double>( "G", "d", 2.25, "comment" );
			ini.Write( "G", "date", when.Date );
			// A DateTime whose date part is zero is written by the generic Write as time of day
			// only, while a midnight date keeps its full ToString form.
			ini.Write( "G", "time", new DateTime( when.TimeOfDay.Ticks ) );
			ini.Write( "G", "dt", when );
			Assert.Equal( 2.25, ini.Read<double>( "G", "d", 0 ) );
			Assert.Equal( when.Date.ToString(), ini.ReadString( "G", "date", "" ) );
			Assert.Equal( when.TimeOfDay.ToString(), ini.ReadString( "G", "time", "" ) );
			// The default here is not DateTime.MinValue, so the result must come from the stored
			// text.
			Assert.Equal( when, ini.Read( "G", "dt", new DateTime( 1, 1, 2, 3, 4, 5 ) ) );
			Assert.Equal( when.Date, ini.Read( "G", "date", DateTime.MinValue ) );
		}

		[Fact]
		public void Job3_MissingOrUnreadableValuesGiveTheDefault()
		{
			IniFile ini = new IniFile( IniFileType.Transient );
			DateTime dflt = new DateTime( 2020, 1, 2, 3, 4, 5 );
			// "bad" is not a number, 300 overflows a byte and "True" is a word.
			ini.Text = "[T]\nbad=x\nbig=300\nword=True\n";

			Assert.Equal( 7, ini.ReadInteger( "T", "none", 7 ) );
			Assert.Equal( 7, ini.ReadInteger( "T", "bad", 7 ) );
			Assert.Equal( 7, ini.ReadByte( "T", "big", 7 ) );
			// The text "True" is not read as true; the default is returned.
			Assert.False( ini.ReadBool( "T", "word", false ) );
			Assert.Equal( 0.5, ini.ReadDouble( "T", "bad", 0.5 ) );
			Assert.Equal( dflt, ini.ReadTime( "T", "none", dflt ) );
			Assert.Equal( dflt, ini.ReadTime( "T", "bad", dflt ) );
			// ReadDate also trims the default to its date.
			Assert.Equal( dflt.Date, ini.ReadDate( "T", "none", dflt ) );
			Assert.Equal( dflt, ini.ReadDateTime( "T", "bad", dflt ) );
			Assert.Equal( "d", ini.Read( "T", "none", "d" ) );
		}

		[Fact]
		public void Job4_HexArraysWithChecksum()
		{
			IniFile ini = new IniFile( IniFileType.Transient );
			byte[] bytes = { 0x0A, 0x1B, 0xFF };
			// WriteStruct returns a checksum of the bytes, which the test pins to one fixed value
			// for this input.
			byte checksum = ini.WriteStruct( "S", "b", bytes );
			Assert.Equal( 0xDB, checksum );
			// Bytes are stored as two uppercase hex digits each, with no separator.
			Assert.Equal( "0A1BFF", ini.ReadString( "S", "b", "" ) );
			Assert.Equal( checksum, ini.ReadChecksum( "S", "b" ) );

			byte[] read = new byte[ 3 ];
			Assert.Equal( checksum, ini.ReadStruct( "S", "b", ref read ) );
			Assert.Equal( bytes, read );

			byte[] wrongSize = { 1, 2 };
			// An array of the wrong length gives checksum 0 and is left unchanged.
			Assert.Equal( 0, ini.ReadStruct( "S", "b", ref wrongSize ) );
			Assert.Equal( new byte[] { 1, 2 }, wrongSize );

			ini.Write( "S", "w", new ushort[] { 0x1234, 0x00FF } );
			ini.Write( "S", "d", new uint[] { 0xDEADBEEF } );
			// Each ushort is four hex digits, high byte first, so 0x1234 followed by 0x00FF gives
			// "123400FF".
			Assert.Equal( "123400FF", ini.ReadString( "S", "w", "" ) );
			Assert.Equal( new ushort[] { 0x1234, 0x00FF }, ini.Read( "S", "w", new ushort[ 2 ] ) );
			Assert.Equal( new uint[] { 0xDEADBEEF }, ini.Read( "S", "d", new uint[ 1 ] ) );
			Assert.Equal( bytes, ini.Read( "S", "b", new byte[ 3 ] ) );
		}

		[Fact]
		public void Job5_EncryptedStrings()
		{
			string name = Path.Combine( fTemp, "secret.ini" );
			IniFile ini = new IniFile( name );
			ini.WriteEncryptedString( "Login", "Password", "p@ss word", new SaltAndKeys( "key", "salt1234" ) );
			// The stored value must not hold the plain text.
			Assert.DoesNotContain( "p@ss word", ini.Text );
			ini.SaveToFile( name );

			IniFile loaded = new IniFile( name );
			Assert.Equal( "p@ss word", loaded.ReadEncryptedString( "Login", "Password", "", new SaltAndKeys( "key", "salt1234" ) ) );
			// A missing key returns the default without decrypting anything.
			Assert.Equal( "none", loaded.ReadEncryptedString( "Login", "Missing", "none", new SaltAndKeys( "key", "salt1234" ) ) );
			try
			{
				// With another key the decryption may throw or may yield other text; either
				// outcome passes, only a match fails.
				Assert.NotEqual( "p@ss word", loaded.ReadEncryptedString( "Login", "Password", "", new SaltAndKeys( "other", "salt1234" ) ) );
			}
			catch( CryptographicException )
			{
			}
		}

		[Fact]
		public void Job6_SectionsAndKeys()
		{
			IniFile ini = new IniFile( IniFileType.Transient );
			ini.Text = "[Server]\nPort=80 ;web port\nHost=a\nFlag\n[Client]\nPort=81\n";

			// Sections come back in file order.
			Assert.Equal( new[] { "Server", "Client" }, ini.ReadSections().Cast<string>() );
			// Section and key lookups ignore case.
			Assert.Equal( "80", ini.ReadSection( "server" )[ "port" ] );
			// The count includes "Flag", a key with no value.
			Assert.Equal( 3, ini.ReadSection( "server" ).Count );
			// The value list skips "Flag", so it has two entries.
			Assert.Equal( new[] { "80", "a" }, ini.ReadSectionValues( "server" ).Cast<string>() );
			Assert.True( ini.SectionExists( "client" ) );
			Assert.False( ini.SectionExists( "none" ) );
			Assert.True( ini.ValueExists( "Server", "host" ) );
			Assert.False( ini.ValueExists( "Client", "host" ) );
			Assert.Equal( "web port", ini.ReadComment( "Server", "Port" ) );

			ini.DeleteKey( "server", "HOST" );
			Assert.False( ini.ValueExists( "Server", "Host" ) );
			// The line names its section, and the text then starts with the header followed by the
			// new line.
			ini.Insert( 0, new IniFileLine( "Server", "First", "1", "" ) );
			Assert.StartsWith( "[Server]" + NL + "First=1" + NL, ini.Text );
			// Dirty is cleared by hand so the assert below shows that EraseSection sets it.
			ini.Dirty = false;
			ini.EraseSection( "client" );
			Assert.False( ini.SectionExists( "Client" ) );
			Assert.True( ini.Dirty );

			ini.Clear();
			Assert.Equal( "", ini.Text );
			// Clear also clears Dirty.
			Assert.False( ini.Dirty );
		}

		[Fact]
		public void Job7_BagEditsLinesThroughPropertyDescriptors()
		{
			IniFile ini = new IniFile( IniFileType.Transient );
			ini.Text = "[Server]\nPort=80 ;web port\n[Client]\nPort=81\n";

			// One descriptor per key: two keys named Port in two sections stay two separate
			// properties.
			PropertyDescriptor[] properties = TypeDescriptor.GetProperties( ini.Bag ).Cast<PropertyDescriptor>().ToArray();
			Assert.Equal( 2, properties.Length );
			PropertyDescriptor server = properties.Single( p => p.Category == "Server" );
			PropertyDescriptor client = properties.Single( p => p.Category == "Client" );
			Assert.Equal( "Port", server.DisplayName );
			Assert.Equal( "web port", server.Description );
			// Every value is shown as a string.
			Assert.Equal( typeof( string ), server.PropertyType );
			Assert.Equal( "80", server.GetValue( ini.Bag ) );
			Assert.Equal( "81", client.GetValue( ini.Bag ) );

			server.SetValue( ini.Bag, "8080" );
			Assert.Equal( "8080", ini.ReadString( "Server", "Port", "" ) );
			Assert.Equal( "web port", ini.ReadComment( "Server", "Port" ) );
			// Setting the Server Port keeps its comment and leaves the Client Port alone.
			Assert.Equal( "81", ini.ReadString( "Client", "Port", "" ) );
			Assert.Contains( "Port=8080", ini.Text );

			server.SetValue( ini.Bag, null );
			// A null value reads back as null, as a key without '=' does.
			Assert.Null( ini.ReadString( "Server", "Port", "" ) );
		}

		[Fact]
		public void Job8_TestStatusPrintsTestedOrUntestedMethods()
		{
			// TestStatus prints to the console, so output is captured in two writers and the
			// console restored in finally for later tests.
			TextWriter console = Console.Out;
			StringWriter tested = new StringWriter();
			StringWriter untested = new StringWriter();
			try
			{
				Console.SetOut( tested );
				new IniFile( IniFileType.Transient ).TestStatus( true );
				Console.SetOut( untested );
				new IniFile( IniFileType.Transient ).TestStatus( false );
			}
			finally
			{
				Console.SetOut( console );
			}
			Assert.Contains( "IniFile.ReadString()=tested", tested.ToString() );
			Assert.DoesNotContain( "untested", tested.ToString() );
			Assert.Contains( "IniFile.ReadEncryptedString()=untested", untested.ToString() );
			// With false only untested methods are listed, so no "=tested" appears.
			Assert.DoesNotContain( "=tested", untested.ToString() );
		}

		[Fact]
		public void Job9_ApplicationPathsAndCaptions()
		{
			Assert.Equal( Path.GetDirectoryName( Application.ExecutablePath ), IniFile.AppDir );
			// AppIni is a bare file name, which the constructor places in AppData.
			Assert.Equal( IniFile.AppTitle + ".ini", IniFile.AppIni );
			Assert.True( Directory.Exists( IniFile.AppData ) );
			Assert.Equal( IniFile.AppTitle, Path.GetFileName( IniFile.AppData ) );
			Assert.Equal( IniFile.AppTitle, Path.GetFileName( IniFile.AppDoc ) );

			string caption = "[appname] - [appname]";
			// Every "[appname]" is replaced, in both the ref form and the form that returns the
			// result.
			IniFile.AdjustCaption( ref caption );
			Assert.Equal( IniFile.AppTitle + " - " + IniFile.AppTitle, caption );
			Assert.Equal( "About " + IniFile.AppTitle, IniFile.AdjustCaption( "About [appname]" ) );
		}

		[Fact]
		public void Job10_DisposeReportsUnsavedChangesUnlessTransient()
		{
			StringWriter debug = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener( debug );
			// The unsaved-changes report goes through Trace, so a listener collects it; it is
			// removed in finally so other tests are not affected.
			Trace.Listeners.Add( listener );
			try
			{
				IniFile transient = new IniFile( IniFileType.Transient );
				Assert.True( transient.Transient );
				transient.WriteString( "A", "x", "1" );
				transient.Dispose();
				// A Transient file reports nothing on Dispose, and is left empty afterwards.
				Assert.Equal( "", debug.ToString() );
				Assert.Empty( transient );

				IniFile persistent = new IniFile( Path.Combine( fTemp, "a.ini" ) );
				persistent.WriteString( "A", "x", "1" );
				persistent.Dispose();
				// A persistent file with unsaved changes reports them, and its text is empty after
				// Dispose.
				Assert.Contains( "modified but not saved", debug.ToString() );
				Assert.Equal( "", persistent.Text );
			}
			finally
			{
				Trace.Listeners.Remove( listener );
			}
		}
	}
}
