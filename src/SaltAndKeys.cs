using System;

namespace Swiss
{
	/// <summary>
	/// The secret that encrypts and decrypts a string: a key and its salt
	/// </summary>
	public class SaltAndKeys
	{
		public SaltAndKeys( string aKey, string aSalt )
		{
			Key  = aKey;
			Salt = aSalt;
		}

		public string Key { get; private set; }

		public string Salt { get; private set; }
	}
}
