using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Swiss
{
	/// <summary>
	/// Encrypts and decrypts strings with AES, its key and IV derived from a SaltAndKeys
	/// </summary>
	public class EncryptIt : IDisposable
	{
		public EncryptIt( SaltAndKeys aSaltAndKeys )
		{
			fAes = Aes.Create();
			using( Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes( aSaltAndKeys.Key, Encoding.UTF8.GetBytes( aSaltAndKeys.Salt ) ) )
			{
				fAes.Key = derive.GetBytes( fAes.KeySize / 8 );
				fAes.IV  = derive.GetBytes( fAes.BlockSize / 8 );
			}
		}

		/// <summary>
		/// Encrypts plain text, returns the cipher text as Base64
		/// </summary>
		/// <param name="aText"></param>
		/// <returns></returns>
		public string Encrypt( string aText )
		{
			byte[] plain = Encoding.UTF8.GetBytes( aText );
			return Convert.ToBase64String( Transform( fAes.CreateEncryptor(), plain ) );
		}

		/// <summary>
		/// Decrypts Base64 cipher text made by Encrypt, returns the plain text
		/// </summary>
		/// <param name="aText"></param>
		/// <returns></returns>
		public string Decrypt( string aText )
		{
			byte[] cipher = Convert.FromBase64String( aText );
			return Encoding.UTF8.GetString( Transform( fAes.CreateDecryptor(), cipher ) );
		}

		public void Dispose()
		{
			fAes.Dispose();
		}

		private static byte[] Transform( ICryptoTransform aTransform, byte[] aData )
		{
			using( aTransform )
			using( MemoryStream ms = new MemoryStream() )
			{
				using( CryptoStream cs = new CryptoStream( ms, aTransform, CryptoStreamMode.Write ) )
				{
					cs.Write( aData, 0, aData.Length );
				}
				return ms.ToArray();
			}
		}

		private Aes fAes;
	}
}
