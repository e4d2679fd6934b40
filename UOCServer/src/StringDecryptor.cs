/*
 * Turns an integer id into a string read from an embedded resource stream, caching each result. On
 * first use it opens the stream and reads a header that holds either one shared key or a fixed key
 * length. Each id then gives a stream offset, where a per-entry key, a length and the data are
 * read. The data passes through ByteDecryptor.DecryptBytes, is mixed with the assembly's public
 * key token when there is one, and is decoded. Results are interned and cached, and once the cache
 * holds 61 entries the stream and keys are released.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class StringDecryptor
{
	private static BinaryReader reader;

	private static byte[] sharedKey;

	private static short keyLength;

	private static bool hashMode;

	private static byte[] publicKeyToken;

	private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(61);

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static string Decrypt(int id)
	{
		// All state is static and shared, so the lock covers both the lazy stream setup and the
		// cache.
		lock (cache)
		{
			if (!cache.TryGetValue(id, out var value))
			{
				if (reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					hashMode = false;
					reader = new BinaryReader(executingAssembly.GetManifestResourceStream("\u200a\u2003\u200b\u2003\u2005\u2006\u2003\u2002\u2008\u200a\u2004\u200b\u2007\u2008"));
					short count = (short)(reader.ReadInt16() ^ 30745);
					if (count == 0)
					{
						keyLength = (short)(reader.ReadInt16() ^ -28924);
					}
					else
					{
						sharedKey = reader.ReadBytes(count);
					}
					AssemblyName name = executingAssembly.GetName();
					publicKeyToken = name.GetPublicKeyToken();
					if (publicKeyToken != null && publicKeyToken.Length == 0)
					{
						publicKeyToken = null;
					}
				}
				int position = id ^ 160628400;
				reader.BaseStream.Position = position;
				byte[] key;
				if (sharedKey != null)
				{
					key = sharedKey;
				}
				else
				{
					short length = ((keyLength == -1) ? ((short)(reader.ReadInt16() ^ -10713 ^ position)) : keyLength);
					key = ((length != 0) ? reader.ReadBytes(length) : null);
				}
				int dataLength = reader.ReadInt32() ^ position ^ -1075192457;
				// The top bit of the stored length flags one-byte characters, and it is cleared so
				// it does not count in the read size.
				bool isAscii = (dataLength & int.MinValue) != 0;
				if (isAscii)
				{
					dataLength &= int.MaxValue;
				}
				byte[] data = ByteDecryptor.DecryptBytes(key, reader.ReadBytes(dataLength));
				if ((publicKeyToken != null) != hashMode)
				{
					for (int index = 0; index < dataLength; index++)
					{
						byte tokenByte = publicKeyToken[index & 7];
						tokenByte = (byte)((tokenByte << 3) | (tokenByte >> 5));
						data[index] = (byte)(data[index] ^ tokenByte);
					}
				}
				if (isAscii && !hashMode)
				{
					char[] chars = new char[dataLength];
					for (int j = 0; j < dataLength; j++)
					{
						chars[j] = (char)data[j];
					}
					value = new string(chars);
				}
				else
				{
					value = Encoding.Unicode.GetString(data, 0, data.Length);
				}
				if (hashMode)
				{
					value = (id + dataLength ^ 936568).ToString("X");
				}
				value = string.Intern(value);
				cache.Add(id, value);
				// After 61 entries the reader is closed, and a later uncached id reopens it
				// because reader is null again.
				if (cache.Count == 61)
				{
					reader.Close();
					reader = null;
					publicKeyToken = null;
					sharedKey = null;
				}
			}
			return value;
		}
	}
}
