using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The save file's encoding: UTF-8 text under AES (CBC, PKCS7) with the game's fixed key.
/// </summary>
public static class FileEncryption
{
	static readonly byte[] _key = Encoding.ASCII.GetBytes("Snowfall-SaveData-Key-0123456789");
	static readonly byte[] _iv = Encoding.ASCII.GetBytes("Snowfall-IV-0001");

	public static byte[] Encryption(string text)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = _key;
			return aes.EncryptCbc(Encoding.UTF8.GetBytes(text), _iv);
		}
	}

	public static string Decryption(byte[] data)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = _key;
			return Encoding.UTF8.GetString(aes.DecryptCbc(data, _iv));
		}
	}
}
