internal sealed partial class MainForm
{
	/// <summary>
	/// The map cache's own encoding: each byte is XORed with a key that steps on with its
	/// position, so a cache file is not a plain bitmap. The same pass undoes it.
	/// </summary>
	void EncodeData(byte[] data, long length)
	{
		byte key = 0x5A;
		for (long i = 0; i < length; i++) {
			data[i] ^= key;
			key = (byte)(key * 5 + 1);
		}
	}

	void DecodeData(byte[] data, long length)
	{
		EncodeData(data, length);
	}
}
