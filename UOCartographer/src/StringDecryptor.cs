using System.Reflection;
using System.Runtime.CompilerServices;
using System.IO;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// Caches decoded strings by code; once all 315 are decoded the resource reader and key material
/// are released.
/// </summary>
static class StringDecryptor {
    private static readonly Dictionary<int, string> strDec = new Dictionary<int, string>(315);
    private static BinaryReader strReader;
    private static byte[] decArray;
    private static short strDecKey;
    private static bool isDec;
    private static byte[] pubKeyToken;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string DecodeString(int code) {
        // The lock makes the cache check, the stream seek and the reads one unit, so concurrent
        // callers cannot move the shared stream position between them.
        lock (strDec) {
            string s;
            if (strDec.TryGetValue(code, out s))
                return s;
            if (strReader == null) {
                Assembly asm = Assembly.GetExecutingAssembly();
                isDec = false;
                strReader = new BinaryReader(asm.GetManifestResourceStream("\u200A\u200A\u2000\u200A\u2008\u200B\u2006\u2001\u2009\u2009\u200A\u2000\u2003\u2004"));
                // A nonzero header value means one key block shared by every string; zero means a
                // per-string length follows instead.
                short num = (short)(strReader.ReadInt16() ^ 0x1D05);
                if (num == 0) {
                    strDecKey = (short)(strReader.ReadInt16() ^ 0x2D59);
                }
                else
                    decArray = strReader.ReadBytes(num);
                var name = asm.GetName();
                pubKeyToken = name.GetPublicKeyToken();
                if (pubKeyToken != null && pubKeyToken.Length == 0)
                    pubKeyToken = null;
            }
            int key = code ^ -1095771369;
            // Each code maps to its own offset in the resource, so reads always start with an
            // absolute seek.
            strReader.BaseStream.Position = key;

            byte[] data;
            if (decArray != null)
                data = decArray;
            else {
                short len;
                if (strDecKey == -1)
                    len = (short)(strReader.ReadInt16() ^ 0x45B ^ key);
                else
                    len = strDecKey;
                if (len == 0)
                    data = null;
                else
                    data = strReader.ReadBytes(len);
            }

            // The top bit of the length flags a single-byte string and is masked off before the
            // length is used.
            int bufLen = strReader.ReadInt32() ^ key ^ -847941233;
            bool flag = ((bufLen & 0x80000000) != 0);
            if (flag)
                bufLen &= 0x7FFFFFFF;

            byte[] bytes = ByteDecryptor.DecryptBytes(data, strReader.ReadBytes(bufLen));

            // The key-token pass runs only when the token presence differs from isDec, which is
            // false after setup, so an assembly without a token skips it.
            if ((pubKeyToken != null) != isDec) {
                for (int i = 0; i < bufLen; i++) {
                    byte b = pubKeyToken[i & 7];
                    // Rotates the token byte left by 3 bits, for example 0x81 becomes 0x0C.
                    b = (byte)((b << 3) | (b >> 5));
                    bytes[i] ^= b;
                }
            }

            if (flag && !isDec) {
                char[] chars = new char[bufLen];
                for (int i = 0; i < bufLen; i++)
                    chars[i] = (char)bytes[i];
                s = new string(chars);
            }
            else
                s = Encoding.Unicode.GetString(bytes, 0, bytes.Length);
            if (isDec)
                s = (code + bufLen ^ 0xE4A78).ToString("X");
            // Interned so repeated lookups share one string instance.
            s = string.Intern(s);
            strDec.Add(code, s);
            // After the last expected string, reader and keys are dropped; any later uncached code
            // would find a null reader.
            if (strDec.Count == 315) {
                strReader.Close();
                strReader = null;
                pubKeyToken = null;
                decArray = null;
            }
            return s;
        }
    }
}
