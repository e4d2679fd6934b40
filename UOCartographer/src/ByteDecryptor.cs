static class ByteDecryptor {
	public static byte[] DecryptBytes(byte[] k, byte[] b) {
		byte k1 = k[1];
		// The seed depends on the buffer length, so the same key gives different streams for
		// different lengths.
		byte prev = (byte)((b.Length + 11) ^ (k1 + 7));
		uint seed = ((uint)k[0] | ((uint)k[2] << 8)) + ((uint)prev << 3);
		ushort rnd = 0;
		for (int i = 0; i < b.Length; i++) {
			if ((i & 1) == 0) {
				seed = seed * 0x343FD + 0x269EC3;
				rnd = (ushort)(seed >> 16);
			}
			byte r = (byte)rnd;
			rnd >>= 8;
			byte cur = b[i];
			b[i] = (byte)(cur ^ k1 ^ (prev + 3) ^ r);
			prev = cur;
		}
		return b;
	}
}
