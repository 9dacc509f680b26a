using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;


namespace Swiss
{
	/// <summary>
	/// IniFile object, supports Read/Write support for Section based Ini Files
	/// </summary>
	public class IniFile : System.Collections.CollectionBase, IDisposable
	{
		#region Events

		/// <summary>
		/// Orders lines by section name with string.CompareTo, which is culture-aware and
		/// case-sensitive. The unstable ArrayList sort does not keep the order of lines within one
		/// section.
		/// </summary>
		private class SectionSorter : IComparer
		{
			public int Compare( object x, object y )
			{
				IniFileLine line1 = ( IniFileLine )x;
				IComparable c1 = line1.Section;
				IniFileLine line2 = ( IniFileLine )y;
				IComparable c2 = line2.Section;
				return c1.CompareTo( c2 );
			}
		}


		#region Constructors
		public IniFile()
		{
			// Defaults
			CommentPadding = 72;
			IgnoreComment = false;
			Transient = false;

			// Allow IniFile to be used in GUI Control
			fBag.SetValue += new PropertySpecEventHandler( fBag_SetValue );
		}

		/// <summary>
		/// Writes a property edited through Bag back as a line. The category is the section, the
		/// name is the key and the description is the comment, so every edit also rewrites that
		/// line's comment.
		/// </summary>
		private void fBag_SetValue( object sender, PropertySpecEventArgs e )
		{
			Debug.WriteLine( "[" + e.Property.Category + "]" );
			if( e.Value != null )
			{
				Debug.WriteLine( e.Property.Name + "=" + e.Value );
			}
			else
			{
				Debug.WriteLine( e.Property.Name );
			}
			WriteString( e.Property.Category, e.Property.Name, e.Value?.ToString(), e.Property.Description );
		}


		public IniFile( IniFileType type )
			: this()
		{
			// Transient only silences the unsaved-changes warning in Dispose.
			Transient = type == IniFileType.Transient;
		}

		public IniFile( string IniFileName )
			: this()
		{
			// Loading creates the folder and an empty file when they are missing, so a new name
			// leaves a zero-length file on disk.
			LoadFromFile( IniFileName );
		}
		#endregion
		#endregion

		#region Methods

		#region System


		/// <summary>
		/// Clears contents (Text) and Dirty Flag
		/// </summary>
		[IsTested]
		public new void Clear()
		{
			base.Clear();
			fDirty = false;
		}


		/// <summary>
		/// Deletes a key from the Ini File (includes Section Header and Comments)
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		[IsTested]
		public void DeleteKey( string aSection, string aKey )
		{
			// Only the first matching line is removed. Headers are generated from the lines, so
			// the header vanishes from Text only when no other line carries that section.
			// Returning right after Remove keeps the enumerator from touching the changed list.
			foreach( IniFileLine line in this )
			{
				if( line.Section.Equals( aSection, StringComparison.OrdinalIgnoreCase ) )
				{
					if( line.Key.Equals( aKey, StringComparison.OrdinalIgnoreCase ) )
					{
						Remove( line );
						return;
					}
				}
			}
		}


		/// <summary>
		/// Called by user code to release resources
		/// </summary>
		public void Dispose()
		{
			if( Dirty && !Transient )
			{
				Debug.WriteLine( "Warning: IniFile modified but not saved!" );
			}
			// Empties the lines without saving; unsaved changes are reported only on the debug
			// output.
			Text = "";
		}

		void IDisposable.Dispose()
		{
			Dispose();
		}




		/// <summary>
		/// Erases all keys (and their Comments) and Section Header
		/// </summary>
		/// <param name="aSection"></param>
		[IsTested]
		public void EraseSection( string aSection )
		{
			// Runs backwards so RemoveAt does not shift lines still to be checked. Comment-only
			// lines of the section go too, because they carry its name. RemoveAt does not mark
			// Dirty, so each removal does.
			for( int i = Count - 1; i >= 0; i-- )
			{
				if( this[ i ].Section.Equals( aSection, StringComparison.OrdinalIgnoreCase ) )
				{
					fDirty = true;
					RemoveAt( i );
				}
			}
		}



		/// <summary>
		/// Inserts a given key at a given index
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		[IsTested]
		public void Insert( int index, IniFileLine value )
		{
			fDirty = true;
            List.Insert( index, value );
		}


		/// <summary>
		/// Loads an Ini File into the class
		/// </summary>
		/// <param name="aFileName"></param>
		[IsTested]
		public void LoadFromFile( string aFileName )
		{
			// Use User Specified FileName
			_SetFileName( aFileName );

			// Ensure Directory Exists
			if( !Directory.Exists( Path.GetDirectoryName( fFileName ) ) )
			{
				Directory.CreateDirectory( Path.GetDirectoryName( fFileName ) );
			}
			// Ensure File Exists
			if( !File.Exists( fFileName ) )
			{
				var file = File.Create( fFileName );
				file.Close();
			}

			// Load Ini File
			using( StreamReader sr = new StreamReader( fFileName ) )
			{
				// Setting Text clears and re-adds lines, which marks Dirty. The flag is reset
				// after this so that a fresh load counts as unchanged.
				Text = sr.ReadToEnd();
			}

			// Reset Dirty Flag
			fDirty = false;
		}



		/// <summary>
		/// Generic Read with Default value
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aDefaultValue"></param>
		/// <returns></returns>
		public T Read<T>( string aSection, string aKey, T aDefaultValue )
		{
			// Dispatches on Type.Name only, so nullable, enum and any other types fall through to
			// the debug message and return the default.
			Type ttype =typeof(T);
			switch( ttype.Name )
			{
				case "String":
					return ( T ) ( object ) ReadString( aSection, aKey, ( string ) ( object ) aDefaultValue );
				case "Int32":
					return ( T ) ( object ) ReadInteger( aSection, aKey, ( int ) ( object ) aDefaultValue );
				case "Byte":
					return ( T ) ( object ) ReadByte( aSection, aKey, ( byte ) ( object ) aDefaultValue );
				case "Boolean":
					return ( T ) ( object ) ReadBool( aSection, aKey, ( bool ) ( object ) aDefaultValue );
				case "Double":
					return ( T ) ( object ) ReadDouble( aSection, aKey, ( double ) ( object ) aDefaultValue );
				case "DateTime":
					var dval=( DateTime ) ( object ) aDefaultValue;
					// The default's shape picks the format. A midnight value reads as a date, a
					// time of day on the minimum date reads as a time, and anything else reads as
					// full date and time. A default of zero ticks counts as date-only.
					if( dval.Date.Ticks == dval.Ticks ) //Date Only
						return ( T ) ( object ) ReadDate( aSection, aKey, dval );
					else if( dval.Date.Ticks == 0 )
						return ( T ) ( object ) ReadTime( aSection, aKey, dval );
					else
						return ( T ) ( object ) ReadDateTime( aSection, aKey, dval );
				case "Byte[]":
					// The default array is filled in place and fixes the expected element count. A
					// missing key or a size mismatch returns it unchanged.
					byte[] bytes = ( byte[] ) ( object ) aDefaultValue;
					ReadStruct( aSection, aKey, ref bytes );
					return ( T ) ( object ) bytes;
				case "UInt16[]":
					ushort[] words = ( ushort[] ) ( object ) aDefaultValue;
					ReadStruct( aSection, aKey, ref words );
					return ( T ) ( object ) words;
				case "UInt32[]":
					uint[] dwords = ( uint[] ) ( object ) aDefaultValue;
					ReadStruct( aSection, aKey, ref dwords );
					return ( T ) ( object ) dwords;
			}
			Debug.WriteLine( String.Format( "Unsupported Type '{0}' for 'Read<T>'", ttype.Name ) );
			return aDefaultValue;
		}



		/// <summary>
		/// Read a Boolean value and return bDefaultValue if not assigned
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aDefaultValue"></param>
		/// <returns></returns>
		[IsTested]
		public bool ReadBool( string aSection, string aKey, bool aDefaultValue )
		{
			int intbuff;
			// Booleans are stored as integers, so any nonzero number is true. Text such as True
			// fails int.TryParse and yields the default.
			if( ValueExists( aSection, aKey ) && int.TryParse( ReadString( aSection, aKey, aDefaultValue.ToString() ), out intbuff ) )
				return ( intbuff == 0 ) ? false : true;
			else
				return aDefaultValue;
		}



		/// <summary>
		/// Reads the Comment for a given section/key, returns empty is not available or assigned
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <returns></returns>
		[IsTested]
		public string ReadComment( string aSection, string aKey )
		{
			foreach( IniFileLine line in this )
			{
				if( line.Section.Equals( aSection, StringComparison.OrdinalIgnoreCase ) )
				{
					if( line.Key.Equals( aKey, StringComparison.OrdinalIgnoreCase ) )
					{
						return line.Comment;
					}
				}
			}
			return "";
		}



		/// <summary>
		/// Read a Date (DateTime ignores time) value and return bDefaultValue if not assigned
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aDefault"></param>
		/// <returns></returns>
		[IsTested]
		public DateTime ReadDate( string aSection, string aKey, DateTime aDefault )
		{
			// Dates are written and parsed with the current culture, so a file saved under another
			// culture may fall back to the default.
			string dateBuff = ReadString( aSection, aKey, aDefault.ToString() );
			var tmp = new DateTime();
			if( ValueExists( aSection, aKey ) && DateTime.TryParse( dateBuff, out tmp ) )
				return tmp.Date;
			else
				return aDefault.Date;
		}



		/// <summary>
		/// Read a DateTime value and return bDefaultValue if not assigned
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aDefault"></param>
		/// <returns></returns>
		[IsTested]
		public DateTime ReadDateTime( string aSection, string aKey, DateTime aDefault )
		{
			string dateBuff = ReadString( aSection, aKey, aDefault.ToString() );
			var tmp = new DateTime();
			if( ValueExists( aSection, aKey ) && DateTime.TryParse( dateBuff, out tmp ) )
				return tmp;
			else
				return aDefault;
		}



		/// <summary>
		/// Read a Double value and return bDefaultValue if not assigned
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aDefaultValue"></param>
		/// <returns></returns>
		[IsTested]
		public double ReadDouble( string aSection, string aKey, double aDefaultValue )
		{
			double dblbuff;
			// Parsed with the current culture and thousands separators allowed, so text 1,5
			// written under a comma-decimal culture reads as 15 under en-US.
			if( ValueExists( aSection, aKey ) && double.TryParse( ReadString( aSection, aKey, aDefaultValue.ToString() ), out dblbuff ) )
				return dblbuff;
			else
				return aDefaultValue;
		}




		/// <summary>
		/// Read an Encrypted String value and return a Decrypted value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aDefault"></param>
		/// <param name="aSaltAndKeys"></param>
		/// <returns></returns>
		public string ReadEncryptedString( string aSection, string aKey, string aDefault, SaltAndKeys aSaltAndKeys )
		{
			if( ValueExists( aSection, aKey ) )
			{ //Exists
				using( EncryptIt cs = new EncryptIt( aSaltAndKeys ) )
				{
					// Decrypt runs only when the key exists; a missing key returns aDefault
					// without using aSaltAndKeys.
					return cs.Decrypt( ReadString( aSection, aKey, "" ) );
				}
			}
			else
			{ //Return Default if not exists
				return aDefault;
			}
		}

		/// <summary>
		/// Read an Integer value and return bDefaultValue if not assigned
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aDefaultValue"></param>
		/// <returns></returns>
		[IsTested]
		public int ReadInteger( string aSection, string aKey, int aDefaultValue )
		{
			int intbuff;
			if( ValueExists( aSection, aKey ) && int.TryParse( ReadString( aSection, aKey, aDefaultValue.ToString() ), out intbuff ) )
				return intbuff;
			else
				return aDefaultValue;
		}

		/// <summary>
		/// Read an Byte value and return bDefaultValue if not assigned
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aDefaultValue"></param>
		/// <returns></returns>
		[IsTested]
		public byte ReadByte( string aSection, string aKey, byte aDefaultValue )
		{
			int intTmp;
			// Numbers outside 0..255, such as 300 or -1, return the default instead of wrapping.
			if( ValueExists( aSection, aKey ) && int.TryParse( ReadString( aSection, aKey, aDefaultValue.ToString() ), out intTmp ) )
				return ( intTmp < byte.MinValue ) || ( intTmp > byte.MaxValue ) ? aDefaultValue : (byte)intTmp;
			else
				return aDefaultValue;
		}



		/// <summary>
		/// Reads all keys for a given section, keys have no values (Use ReadSectionValues)
		/// </summary>
		/// <param name="aSection"></param>
		/// <returns></returns>
		[IsTested]
		public StringDictionary ReadSection( string aSection )
		{
			// Section matching ignores case, as in ReadString. StringDictionary lowercases keys and
			// throws ArgumentException when a key repeats, ignoring case.
			StringDictionary dictbuff = new StringDictionary();
			foreach( IniFileLine line in this )
			{
				if( line.Section.Equals( aSection, StringComparison.OrdinalIgnoreCase ) && line.Key.Trim().Length != 0 )
				{
					dictbuff.Add( line.Key, line.Value );
				}
			}
			return dictbuff;
		}



		/// <summary>
		/// Reads a Single Dimension Array for a given section
		/// </summary>
		/// <param name="aSection"></param>
		/// <returns></returns>
		[IsTested]
		public StringCollection ReadSectionValues( string aSection )
		{
			StringCollection values = new StringCollection();
			foreach( IniFileLine line in this )
			{
				// Section matching ignores case here as well. Lines whose value is blank or null
				// (key-only lines) are skipped.
				if( line.Section.Equals( aSection, StringComparison.OrdinalIgnoreCase ) && !string.IsNullOrWhiteSpace( line.Value ) )
				{
					values.Add( line.Value );
				}
			}
			return values;
		}


		/// <summary>
		/// Reads all Applicable Sections in the Ini File
		/// </summary>
		/// <returns></returns>
		[IsTested]
		public StringCollection ReadSections()
		{
			StringCollection sections = new StringCollection();
			foreach( IniFileLine line in this )
			{
				// StringCollection.Contains is ordinal, so sections that differ only in case are
				// listed separately. Comment lines before the first header add an empty section
				// name.
				if( !sections.Contains( line.Section ) )
				{
					sections.Add( line.Section );
				}
			}
			return sections;
		}


		/// <summary>
		/// Read a String value and return bDefaultValue if not assigned
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aDefaultValue"></param>
		/// <returns></returns>
		[IsTested]
		public string ReadString( string aSection, string aKey, string aDefaultValue )
		{
			// The first match wins when a key repeats. Section and key compare ordinally, ignoring
			// case. A key-only line returns null, not the default.
			foreach( IniFileLine line in this )
			{
				if( line.Section.Equals( aSection, StringComparison.OrdinalIgnoreCase ) )
				{
					if( line.Key.Equals( aKey, StringComparison.OrdinalIgnoreCase ) )
					{
						return ( line.Value ); //If it exists return it
					}
				}
			}
			return aDefaultValue;
		}

		/// <summary>
		/// Read a checksum value and return its calculated checksum
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <returns></returns>
		public byte ReadChecksum( string aSection, string aKey)
		{
			// A missing key gives empty text, whose checksum is 0xFF.
			return CalcCheckSum( ReadString( aSection, aKey, "" )); 
		}
		public byte ReadStruct( string aSection, string aKey, ref byte[] aValue )
		{
			// Each byte takes two hex characters, so a byte[3] needs six, e.g. 0A1BFF gives {0x0A,
			// 0x1B, 0xFF}. Integer division lets one trailing odd character pass the size check,
			// and that character is ignored.
			string tmp = ReadString( aSection, aKey, "" );
			int siz = 2;

			// On a size mismatch aValue is left untouched and 0 is returned. Non-hex text throws
			// FormatException from Convert.
			if( tmp.Length / siz != aValue.Length )
			{
				Debug.WriteLine( String.Format( "Struct size mismatch {0} {1}", tmp.Length / siz, aValue.Length ) );
				return 0;
			}
			for( int i = 0; i < aValue.Length; i++ )
			{
				aValue[ i ] = Convert.ToByte( tmp.Substring( i * siz, siz ), 16 );
			}
			// This is the same value WriteStruct returned for this text.
			return CalcCheckSum( tmp );
		}
		public byte ReadStruct( string aSection, string aKey, ref ushort[] aValue )
		{
			string tmp = ReadString( aSection, aKey, "" );
			// Four hex characters per element, e.g. 1234 gives 0x1234.
			int siz = 4;

			if( tmp.Length / siz != aValue.Length )
			{
				Debug.WriteLine( String.Format( "Struct size mismatch {0} {1}", tmp.Length / siz, aValue.Length ) );
				return 0;
			}
			for( int i = 0; i < aValue.Length; i++ )
			{
				aValue[ i ] = Convert.ToUInt16( tmp.Substring( i * siz, siz ), 16 );
			}
			return CalcCheckSum( tmp );
		}
		public byte ReadStruct( string aSection, string aKey, ref uint[] aValue )
		{
			string tmp = ReadString( aSection, aKey, "" );
			// Eight hex characters per element. The checksum still sums 2-character pairs of the
			// text.
			int siz = 8;

			if( tmp.Length / siz != aValue.Length )
			{
				Debug.WriteLine( String.Format( "Struct size mismatch {0} {1}", tmp.Length / siz, aValue.Length ) );
				return 0;
			}
			for( int i = 0; i < aValue.Length; i++ )
			{
				aValue[ i ] = Convert.ToUInt32( tmp.Substring( i * siz, siz ), 16 );
			}
			return CalcCheckSum( tmp );
		}



		/// <summary>
		/// Read a Time (Date Ignored) value and return bDefaultValue if not assigned
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aDefault"></param>
		/// <returns></returns>
		[IsTested]
		public DateTime ReadTime( string aSection, string aKey, DateTime aDefault )
		{
			string dateBuff = ReadString( aSection, aKey, aDefault.ToString() );
			var tmp = new DateTime();
			// A missing key or text that fails to parse returns aDefault unchanged.
			if( ValueExists( aSection, aKey ) && DateTime.TryParse( dateBuff, out tmp ) )
				return new DateTime().AddTicks( tmp.TimeOfDay.Ticks );
			else
				return aDefault;
		}



		/// <summary>
		/// Saves the Ini File to the disk under a given filename, no path applies APP directory, blank applies EXE name
		/// </summary>
		/// <param name="aFileName"></param>
		[IsTested]
		public void SaveToFile( string aFileName )
		{
			//Use User Specified FileName
			_SetFileName( aFileName );
			//Ensure directory exists
			if( !Directory.Exists( Path.GetDirectoryName( fFileName ) ) )
			{
				Directory.CreateDirectory( Path.GetDirectoryName( fFileName ) );
			}

			//Save Ini Settings
			using( StreamWriter sw = new StreamWriter( fFileName ) )
			{
				// StreamWriter replaces any existing file and writes UTF-8.
				sw.Write( Text );
			}

			//Reset Dirty Flag
			fDirty = false;

		}



		/// <summary>
		/// Duplicates current Ini file under a new name, it also deletes the old file
		/// </summary>
		/// <param name="aFileName"></param>
		[IsTested]
		public void Rename( string aFileName )
		{
			// Saves under the new name first, then deletes the previously resolved file unless it
			// is the one just saved. Before any load or save FileName is null, and File.Exists then
			// returns false.
			string prevFileName = this.FileName;
			this.SaveToFile( aFileName );
			if( System.IO.File.Exists( prevFileName ) && !prevFileName.Equals( this.FileName, StringComparison.OrdinalIgnoreCase ) )
				System.IO.File.Delete( prevFileName );
		}


		/// <summary>
		/// Checks to ensure a Given Section Exists in the Ini File
		/// </summary>
		/// <param name="aSection"></param>
		/// <returns></returns>
		[IsTested]
		public bool SectionExists( string aSection )
		{
			foreach( IniFileLine line in this )
			{
				if( line.Section.Equals( aSection, StringComparison.OrdinalIgnoreCase ) )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Show TestStatus
		/// </summary>
		/// <param name="tested"></param>
		public void TestStatus( Boolean tested )
		{
			Console.WriteLine( "[{0}]", ToString() );
			Console.WriteLine( ";Start of class test status..." );
			// GetMethods returns public methods only, including property accessors such as
			// get_Text. The DeclaringType check drops members inherited from CollectionBase and
			// Object.
			MethodInfo[] methodcollection = typeof( IniFile ).GetMethods();
			foreach( MethodInfo method in methodcollection )
			{
				if( ( method.DeclaringType.Name.Equals( "IniFile", StringComparison.OrdinalIgnoreCase ) ) && ( IsMemberTested( method ) == tested ) )
				{
					if( IsMemberTested( method ) )
					{
						Console.WriteLine( "{0}.{1}()=tested", method.DeclaringType.Name, method.Name );
					}
					else
					{
						Console.WriteLine( "{0}.{1}()=untested", method.DeclaringType.Name, method.Name );
					}
				}
			}
			Console.WriteLine( ";...End of test status" );
		}


		/// <summary>
		/// Saves the Ini File to the disk under last used or loaded name, no path applies APP directory, blank applies EXE name
		/// </summary>
		public void UpdateFile()
		{
			// Before any load or save fFileName is null, so the name falls back to AppIni inside
			// AppData.
			SaveToFile( fFileName );
		}



		/// <summary>
		/// Check for key with a Section
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <returns></returns>
		[IsTested]
		public bool ValueExists( string aSection, string aKey )
		{
			foreach( IniFileLine line in this )
			{
				if( line.Section.Equals( aSection, StringComparison.OrdinalIgnoreCase ) )
				{
					if( line.Key.Equals( aKey, StringComparison.OrdinalIgnoreCase ) )
					{
						return true;
					}
				}
			}
			return false;
		}

		#endregion System

		// writes with empty comment
		public void Write<T>( string aSection, string aKey, T aValue )
		{
			Write<T>( aSection, aKey, aValue, string.Empty );
		}

		/// <summary>
		/// Generic Write with comment, the objects should have a ToString() to provide text strings
		/// </summary>
		/// <typeparam name="T">Type name</typeparam>
		/// <param name="aSection">Section name</param>
		/// <param name="aKey">Key name</param>
		/// <param name="aValue">Object to write</param>
		/// <param name="aComment">Comment to write</param>
		public void Write<T>( string aSection, string aKey, T aValue, string aComment )
		{
			Type ttype=typeof(T);
			switch( ttype.Name )
			{
				case "String":
					WriteString( aSection, aKey, ( string ) ( object ) aValue, aComment );
					break;
				case "Int32":
					WriteInteger( aSection, aKey, ( int ) ( object ) aValue, aComment );
					break;
				case "Byte":
					WriteByte( aSection, aKey, ( byte ) ( object ) aValue, aComment );
					break;
				case "Boolean":
					WriteBool( aSection, aKey, ( bool ) ( object ) aValue, aComment );
					break;
				case "Double":
					WriteDouble( aSection, aKey, ( double ) ( object ) aValue, aComment );
					break;
				case "DateTime":
					var dval=( DateTime ) ( object ) aValue;
					if( dval.Date.Ticks == dval.Ticks ) //Date Only
					{
						WriteDate( aSection, aKey, dval, aComment );
					}
					else if( dval.Date.Ticks == 0 )
					{
						WriteTime( aSection, aKey, dval, aComment );
					}
					else
					{
						WriteDateTime( aSection, aKey, dval, aComment );
					}
					break;
				case "Byte[]":
					WriteStruct( aSection, aKey, ( byte[] ) ( object ) aValue, aComment );
					break;
				case "UInt16[]":
					WriteStruct( aSection, aKey, ( UInt16[] ) ( object ) aValue, aComment );
					break;
				case "UInt32[]":
					WriteStruct( aSection, aKey, ( UInt32[] ) ( object ) aValue, aComment );
					break;
				default:
					Debug.WriteLine( String.Format( "Unsupported Type '{0}' for 'Write<T>'", ttype.Name ) );
					break;
			}
		}


		/// <summary>
		/// Write a Boolean value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		/// <param name="aComment"></param>
		[IsTested]
		public void WriteBool( string aSection, string aKey, bool aValue, string aComment )
		{
			WriteInteger( aSection, aKey, aValue ? 1 : 0, aComment );
		}

		/// <summary>
		/// Write a Boolean value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		[IsTested]
		public void WriteBool( string aSection, string aKey, bool aValue )
		{
			WriteBool( aSection, aKey, aValue, "" );
		}


		/// <summary>
		/// Write a Date value (DateTime ignores time)
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		/// <param name="aComment"></param>
		[IsTested]
		public void WriteDate( string aSection, string aKey, DateTime aValue, string aComment )
		{
			WriteString( aSection, aKey, aValue.Date.ToString(), aComment );
		}


		/// <summary>
		/// Write a Date value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		[IsTested]
		public void WriteDate( string aSection, string aKey, DateTime aValue )
		{
			WriteDate( aSection, aKey, aValue, "" );
		}


		/// <summary>
		/// Write a DateTime value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		/// <param name="aComment"></param>
		[IsTested]
		public void WriteDateTime( string aSection, string aKey, DateTime aValue, string aComment )
		{
			WriteString( aSection, aKey, aValue.ToString(), aComment );
		}


		/// <summary>
		/// Write a DateTime value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		[IsTested]
		public void WriteDateTime( string aSection, string aKey, DateTime aValue )
		{
			WriteDateTime( aSection, aKey, aValue, "" );
		}


		/// <summary>
		/// Write a Double value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		/// <param name="aComment"></param>
		[IsTested]
		public void WriteDouble( string aSection, string aKey, double aValue, string aComment )
		{
			WriteString( aSection, aKey, aValue.ToString(), aComment );
		}


		/// <summary>
		/// Write a Double value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		[IsTested]
		public void WriteDouble( string aSection, string aKey, double aValue )
		{
			WriteDouble( aSection, aKey, aValue, "" );
		}



		/// <summary>
		/// Write an Encrypted String along with its decrypting SaltAndKey
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		/// <param name="aComment"></param>
		/// <param name="aSaltAndKeys"></param>
		public void WriteEncryptedString( string aSection, string aKey, string aValue, string aComment, SaltAndKeys aSaltAndKeys )
		{
			using( EncryptIt cs = new EncryptIt( aSaltAndKeys ) )
			{
				WriteString( aSection, aKey, cs.Encrypt( aValue ), aComment );
			}
		}
		public void WriteEncryptedString( string aSection, string aKey, string aValue, SaltAndKeys aSaltAndKeys )
		{
			WriteEncryptedString( aSection, aKey, aValue, "", aSaltAndKeys );
		}


		/// <summary>
		/// Write an Integer value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		/// <param name="aComment"></param>
		[IsTested]
		public void WriteInteger( string aSection, string aKey, int aValue, string aComment )
		{
			WriteString( aSection, aKey, aValue.ToString(), aComment );
		}


		/// <summary>
		/// Write an Integer value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		[IsTested]
		public void WriteInteger( string aSection, string aKey, int aValue )
		{
			WriteInteger( aSection, aKey, aValue, "" );
		}

		/// <summary>
		/// Write a Byte value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		/// <param name="aComment"></param>
		[IsTested]
		public void WriteByte( string aSection, string aKey, byte aValue, string aComment )
		{
			WriteString( aSection, aKey, aValue.ToString(), aComment );
		}
		/// <summary>
		/// Write a Byte value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		[IsTested]
		public void WriteByte( string aSection, string aKey, byte aValue )
		{
			WriteByte( aSection, aKey, aValue, "" );
		}


		/// <summary>
		/// Write a String value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		[IsTested]
		public void WriteString( string aSection, string aKey, string aValue )
		{
			WriteString( aSection, aKey, aValue, "" );
		}


		/// <summary>
		/// Write a String value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		/// <param name="aComment"></param>
		[IsTested]
		public void WriteString( string aSection, string aKey, string aValue, string aComment )
		{
#region Adding to a Section
			//Find the last instance of that section and add the new values to the end of the section
			//(so that one section does not overwrite another where the same section header occurs more than once)

				int insertAt = -1;
				foreach( IniFileLine line in this )
				{
					if( line.Section.Equals( aSection, StringComparison.OrdinalIgnoreCase ) )
					{
						// insertAt updates on every match and so ends on the last line of the
						// section, even when its header appears more than once.
						insertAt = IndexOf( line ); //Loop until the last valid line in the section
						if( line.Key.Equals( aKey, StringComparison.OrdinalIgnoreCase ) )
						{
							// An existing key is updated in place and its comment replaced, so
							// writing with an empty comment clears one already present. Changing
							// fields inside the foreach is allowed because the list itself is
							// unchanged before returning.
							line.Value = aValue;
							line.Comment = aComment;
							fDirty = true;
							return;
						}
					}
				}

				if( insertAt == -1 )
			{
				// A new section goes to the end; its header appears when Text is generated.
				Add( new IniFileLine( aSection, aKey, aValue, aComment ) );
				}
				else
				{
					// A new key follows the last line of its section, which keeps it under that
					// section's header in the output.
					Insert( ( insertAt + 1 ), new IniFileLine( aSection, aKey, aValue, aComment ) );
				}
			#endregion
		}

		public byte WriteStruct( string aSection, string aKey, byte[] aValue, string aComment )
		{
			int bytesize = 2;
			// X2 zero-pads each byte, so {10, 27, 255} becomes 0A1BFF, the form ReadStruct
			// expects.
			string tmp = String.Join( string.Empty, Array.ConvertAll<byte, string>( aValue, x => x.ToString( string.Format( "X{0}", bytesize ) ) ) );
			WriteString( aSection, aKey, tmp, aComment );
			Debug.WriteLine( tmp );
			// This is the same checksum ReadStruct returns for this text.
			return CalcCheckSum( tmp );
		}
		public byte WriteStruct( string aSection, string aKey, byte[] aValue )
		{
			return WriteStruct( aSection, aKey, aValue, "" );
		}

		public byte WriteStruct( string aSection, string aKey,ushort[] aValue, string aComment )
		{
			int wordsize = 4;
			// X4 pads each element to four digits, e.g. 0x00FF becomes 00FF.
			string tmp = String.Join( string.Empty, Array.ConvertAll<UInt16, string>( aValue, x => x.ToString( string.Format( "X{0}", wordsize ) ) ) );
			WriteString( aSection, aKey, tmp, aComment );
			Debug.WriteLine( tmp );
			return CalcCheckSum( tmp );
		}
		public byte WriteStruct( string aSection, string aKey, ushort[] aValue )
		{
			return WriteStruct( aSection, aKey, aValue, "" );
		}
		public byte WriteStruct( string aSection, string aKey, uint[] aValue, string aComment )
		{
			int dwordsize = 8;
			// X8 pads each element to eight digits.
			string tmp = String.Join( string.Empty, Array.ConvertAll<UInt32, string>( aValue, x => x.ToString( string.Format( "X{0}", dwordsize ) ) ) );
			WriteString( aSection, aKey, tmp, aComment );
			Debug.WriteLine( tmp );
			return CalcCheckSum( tmp );
		}
		public byte WriteStruct( string aSection, string aKey, uint[] aValue )
		{
			return WriteStruct( aSection, aKey, aValue, "" );
		}


		/// <summary>
		/// Write a Time (DateTime ignores Date) value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		/// <param name="aComment"></param>
		[IsTested]
		public void WriteTime( string aSection, string aKey, DateTime aValue, string aComment )
		{
			// Stored as TimeSpan text such as 14:30:00 with no date; ReadTime parses it back as a
			// time of day.
			WriteString( aSection, aKey, aValue.TimeOfDay.ToString(), aComment );
		}


		/// <summary>
		/// Write a Time (DateTime ignores Date) value
		/// </summary>
		/// <param name="aSection"></param>
		/// <param name="aKey"></param>
		/// <param name="aValue"></param>
		[IsTested]
		public void WriteTime( string aSection, string aKey, DateTime aValue )
		{
			WriteTime( aSection, aKey, aValue, "" );
		}

		#endregion

		#region Path Management
		/// <summary>
		/// Returns the Current Application Directory, fully resolved
		/// </summary>
		public static string AppDir
		{
			get
			{
				return Path.GetDirectoryName( Application.ExecutablePath );
			}
		}

		/// <summary>
		/// Returns the current application EXE name with an Ini extension, does not included the path
		/// </summary>
		public static string AppIni
		{
			get
			{
				return Application.ProductName + ".ini";
			}
		}
		/// <summary>
		/// Returns the Roaming Directry for the Current Application
		/// </summary>
		public static string AppData
		{
			get
			{
				// Reading this property creates the folder as a side effect.
				string dataDir = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), AppTitle );
				if( !Directory.Exists( dataDir ) )
				{
					Directory.CreateDirectory( dataDir );
				}
				return dataDir;
			}
		}
		/// <summary>
		/// Returns the User Document Directry for the Current Application
		/// </summary>
		public static string AppDoc
		{
			get
			{
				// Personal is the user's Documents folder; it is created on first read.
				string docDir = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Personal), AppTitle);
				if( !Directory.Exists( docDir ) )
				{
					Directory.CreateDirectory( docDir );
				}
				return docDir;
			}
		}
		/// <summary>
		/// Returns the current application title, if a product name isn't available, it must be determined from the EXE name
		/// </summary>
		public static string AppTitle
		{
			get
			{
				if( String.IsNullOrEmpty( Application.ProductName ) )
				{
					return Path.GetFileNameWithoutExtension( Application.ExecutablePath );
				}
				else
				{
					return Application.ProductName;
				}
			}
		}

		/// <summary>
		/// Adjusts a string' occurance of [appname] with the actual AppTitle
		/// </summary>
		/// <param name="caption"></param>
		public static void AdjustCaption( ref string caption )
		{
			// Every occurrence of [appname] is replaced. The match is case-sensitive.
			if( caption.Contains( "[appname]" ) )
			{
				caption = caption.Replace( "[appname]", AppTitle );
			}
		}
		public static string AdjustCaption( string caption )
		{
			if( caption.Contains( "[appname]" ) )
			{
				return caption.Replace( "[appname]", AppTitle);
			}
			return caption;
		}
		#endregion


		#region Properties
		#region Public
		/// <summary>
		/// The getter rebuilds the file text from the lines on each call. The setter replaces all
		/// lines by parsing, which marks Dirty.
		/// </summary>
		[IsTested]
		public string Text
		{
			[IsTested]
			get
			{
				return _GetText();
			} //Unformated Text of whole Ini File
			[IsTested]
			set
			{
				_SetText( value );
			}
		}  //Unformated Text of whole Ini File

		/// <summary>
		/// Gets the current Ini FileName
		/// </summary>
		public string FileName
		{
			get
			{
				return fFileName;
			}
		}

		/// <summary>
		/// Column at which ';' starts on lines that carry a comment. It is 0 until the constructor
		/// sets 72.
		/// </summary>
		public int CommentPadding
		{ //Sets Padded space used on Comments for formatting
			get { return iCommentPadding; }
			set { iCommentPadding = value; }
		}

		public bool Dirty
		{ //Flag for detecting if Ini Class is Dirty or not (for saving)
			get
			{
				return fDirty;
			}
			set
			{
				fDirty = value;
			}
		}

		/// <summary>
		/// When true, ';' is not treated as a comment start while parsing, so it stays inside keys
		/// and values.
		/// </summary>
		public bool IgnoreComment
		{
			get { return bIgnoreComment; }
			set { bIgnoreComment = value; }
		}

		public bool Transient
		{
			get { return bTransient; }
			set { bTransient = value; }
		}

		/// <summary>
		/// Rebuilt from the current lines on every get: one string property per line, with the
		/// section as category and the comment as description.
		/// </summary>
		public PropertyTable Bag
		{ //For use with GUI Integration
			get
			{
				this.fBag.Properties.Clear();
				foreach( IniFileLine line in this )
				{
					int psidx = this.fBag.Properties.Add( new PropertySpec( line.Key, typeof( string ), line.Section, line.Comment ) );
					fBag[ fBag.Properties[ psidx ].Key ] = line.Value;
				}
				return fBag;
			}
			set { fBag = value; }
		}

		#endregion
		#endregion

		#region Private
		[IsTested]
		private IniFileLine this[ int index ]
		{
			get
			{
				return ( IniFileLine ) List[ index ];
			}
			set
			{
				fDirty = true;
				List[ index ] = value;
			}
		}

		#endregion

		#region Internal Methods
		/// <summary>
		/// Left empty. Dirty is set by Add, Insert, Remove and the indexer, not by these hooks, so
		/// RemoveAt and direct List changes leave it as it was.
		/// </summary>
		protected override void OnInsert( int index, object value )
		{
		}

		protected override void OnRemove( int index, object value )
		{
		}

		protected override void OnSet( int index, object oldValue, object newValue )
		{
		}

		protected override void OnValidate( object value )
		{
			// The type must match exactly, so instances of classes derived from IniFileLine are
			// rejected.
			if( value.GetType() != typeof( IniFileLine ) )
				throw new ArgumentException( "value must be of type IniLine.", "value" );
		}

		/// <summary>
		/// Sums the text's 2-character hex pairs into a byte, wrapping mod 256, then takes the
		/// one's complement. For example, 0A1BFF sums to 0x124, wraps to 0x24 and gives 0xDB. Empty
		/// text gives 0xFF, and a trailing odd character is ignored.
		/// </summary>
		private byte CalcCheckSum( string aValue )
		{
			int siz = 2;
			byte chksm=0;
			for( int i = 0; i < ( aValue.Length / siz ); i++ )
			{
				chksm += Convert.ToByte( aValue.Substring( i * siz, siz ), 16 );
			}
			chksm ^= 0xFF; //1's comp
			return chksm;
		}

		[IsTested]
		private int Add( IniFileLine value )
		{
			fDirty = true;
			return List.Add( value );
		}

		private bool Contains( IniFileLine value )
		{
			return List.Contains( value );
		}

		private int IndexOf( IniFileLine value )
		{
			return List.IndexOf( value );
		}

		private void Remove( IniFileLine value )
		{
			fDirty = true;
			List.Remove( value );
		}

		private void Sort()
		{
			fDirty = true;
			IComparer myComparer = new SectionSorter();
			InnerList.Sort( myComparer );
		}


		[IsTested]
		private string _GetText()
		{
			StringWriter swTmp = new StringWriter();
			string aSection = "";
			foreach( IniFileLine line in this )
			{
				// Lines with an empty section, i.e. anything parsed before the first header, are
				// written above it with no header of their own.
				// A header is written whenever the section changes, so a section split by another
				// one gets a second header.
				if( !aSection.Equals( line.Section, StringComparison.OrdinalIgnoreCase ) )
				{
					if( aSection.Length != 0 ) swTmp.WriteLine( "" ); //Add empty line between sections
					swTmp.WriteLine( "[{0}]", line.Section );
					aSection = line.Section;
				}
				if( line.Comment.Length == 0 )
				{
					if( line.Key.Length == 0 )
					{
						if( line.Value.Length != 0 )
						{ //Value must be assigned, however neither key or comment
							// Value-only and empty lines are written as comments, so on reload
							// they come back as comment-only lines.
							swTmp.WriteLine( ";Value only Line: '{0}'", line.Value ); //Value Only??
						}
						else
						{
							swTmp.WriteLine( ";Empty Line" );
						}
					}
					else
					{
						if( line.Value != null )
							swTmp.WriteLine( "{0}={1}", line.Key, line.Value );
						else
							swTmp.WriteLine( "{0}", line.Key );
					}
				}
				else
				{ //Has a Comment
					if( line.Key.Length == 0 )
					{
						if( line.Value.Length != 0 )
						{ //Value must be assigned, however neither key or comment
							swTmp.WriteLine( ";Value only Line with Comment: '{0}' ;{1}", line.Value, line.Comment ); //Value Only??
						}
						else
						{
							swTmp.WriteLine( "{0};{1}", line.Key.PadRight( iCommentPadding ), line.Comment );
						}
					}
					else
					{
						// The value is padded so ';' falls at column CommentPadding. With padding
						// 72, key Port pads the value to 67 characters (4 + 1 + 67). A line already
						// past that column gets no padding and ';' follows it directly.
						if( line.Value != null )
							swTmp.WriteLine( "{0}={1};{2}", line.Key, line.Value.PadRight( Math.Max( 0, iCommentPadding - line.Key.Length - 1 ) ), line.Comment );
						else
							swTmp.WriteLine( "{0};{1}", line.Key.PadRight( Math.Max( 0, iCommentPadding - 1 ) ), line.Comment );
					}
				}
			}

			return swTmp.ToString();
		}

		[IsTested]
		private void _SetText( string value )
		{
			using( StringReader sr = new StringReader( value ) )
			{ //Read in value
				// Replaces the lines rather than merging into them; each added line marks Dirty.
				Clear();
				try
				{
					//Init
					string aSection = "";
					while( sr.Peek() > -1 )
					{
						// Blank lines add nothing, so they are not kept on save.
						string strLine = sr.ReadLine().Trim();
						string strComment = "";
						// The first ';' starts the comment, so keys and values cannot hold ';'
						// unless IgnoreComment is set.
						if( ( strLine.Contains( ";" ) ) && ( bIgnoreComment == false ) )
						{
							strComment = strLine.Substring( strLine.IndexOf( ";" ) + 1 ).Trim(); //Strip off comment portion
							strLine    = strLine.Substring( 0, strLine.IndexOf( ";" ) ).Trim(); //Everything up to comment
						}
						if( ( strLine.Length == 0 ) && ( strComment.Length != 0 ) )
						{
							// A comment-only line takes the current section. Before any header
							// that section is empty, and _GetText writes it above the first one.
							Add( new IniFileLine( aSection, "", "", strComment ) ); //Comment Only
							continue;
						}
						// Only a whole trimmed line in brackets counts as a header. Spaces inside
						// the brackets are trimmed later by IniFileLine.
						if( strLine.StartsWith( "[" ) && strLine.EndsWith( "]" ) )
						{ //Read in Section
							aSection = strLine.Substring( 1, strLine.Length - 2 ); //Strip '[]' from Section
						}
						else if( strLine.Contains( "=" ) )
						{ //Read in Key and Value Combination
							// Splits at the first '=', so a=b=c gives key a and value b=c.
							// IniFileLine trims both sides.
							string aKey   = strLine.Substring( 0, strLine.IndexOf( "=" ) );
							string aValue = strLine.Substring( strLine.IndexOf( "=" ) + 1 );
							Add( new IniFileLine( aSection, aKey, aValue, strComment ) );
						}
						else if( strLine.Length != 0 )
						{ //Read Key only
							// A line without '=' becomes a key with a null value, which is written
							// back as the bare key.
							Add( new IniFileLine( aSection, strLine, null, strComment ) );
						}
					}
				}
				catch( Exception ex )
				{
					throw new Exception( "Error parsing String", ex );
				}
			}
		}


		internal void _SetFileName( string IniFileName )
		{
			string iniName;
			if( String.IsNullOrEmpty( IniFileName ) )
			{
				iniName = AppIni;
			}
			else
			{
				iniName = IniFileName;
			}
			// A name with no directory part equals its own file name and is placed in AppData,
			// creating that folder. Anything else is resolved against the current directory by
			// Path.GetFullPath.
			if( iniName == Path.GetFileName( iniName ) )
			{ //Only filename, prepend path
				fFileName = Path.Combine( IniFile.AppData, iniName );
			}
			else
			{ //Given a path
				fFileName = Path.GetFullPath( iniName );
			}
		}
		#endregion

		#region Internal Variables
		private bool fDirty;
		private string fFileName;
		private int iCommentPadding=0;
		private bool bTransient=false;
		private PropertyTable fBag   = new PropertyTable();
		private bool bIgnoreComment=false;

		[IsTested]
		private static bool IsMemberTested( MemberInfo member )
		{
			// Passing true also returns attributes inherited from overridden members.
			object[] attributes = member.GetCustomAttributes( true );
			foreach( object attribute in attributes )
			{
				if( ( attribute ) is IsTestedAttribute )
				{
					return true;
				}
			}
			return false;
		}
		#endregion


	}
}
