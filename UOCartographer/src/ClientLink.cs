/*
 * Logs in to the configured host over UDP with a two-step handshake, then polls it for the
 * positions of other users and writes them into MainForm.clients. Each outgoing message is built
 * in the shared 27-byte outData buffer. BuildPacketHeader writes the message id and a big-endian
 * sequence number, AppendPayload copies bytes after that header, and SendPacket stamps a checksum
 * into the last two bytes and sends it. Login has to run first, because it creates uc and resets
 * messageNum; RequestUserList and Logout reuse that socket and keep counting up from there. Login
 * results, logouts and send failures are appended to Distro.log in the data folder.
 */
using System.Net.Sockets;
using System.Net;

using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;

using System.Windows.Forms;

internal sealed class ClientLink
{
    /// <summary>
    /// Set from the first address the configured host name resolves to; epAny is given the same
    /// endpoint.
    /// </summary>
    private static IPEndPoint ep = null;
    private static EndPoint epAny = null;
    private static UdpClient uc = null;

    /// <summary>
    /// Sequence number written into header bytes 1–4. Login sets it to 0, then raises it after each
    /// send; Logout raises it even when the send fails.
    /// </summary>
    private static uint messageNum = 0;

    /// <summary>
    /// One SHA1 instance serves both the stored password hash and the per-login response hash.
    /// </summary>
    private static SHA1 sha1 = new SHA1CryptoServiceProvider();

    /// <summary>
    /// Receive returns a new array and replaces these buffers, so their starting sizes do not limit
    /// how long a reply can be.
    /// </summary>
    private static byte[] buf = new byte[32];
    private static byte[] bufLarge = new byte[4096];
    /// <summary>
    /// Taken from the first login reply: the salt from bytes 5–20 and the seed from bytes 21–24.
    /// </summary>
    private static byte[] bufSalt = new byte[16];
    private static byte[] bufUOSeed = new byte[4];

    private static byte[] bufName = new byte[128];
    private static byte[] bufPasswordByte = new byte[20];
    /// <summary>
    /// Holds the 4 seed bytes followed by the 20-byte stored hash; these 24 bytes are hashed again
    /// to form the login response.
    /// </summary>
    private static byte[] bufPasswordCombined = new byte[24];

    /// <summary>
    /// Becomes true once a user-list reply passes its checksum. It is cleared at the start of each
    /// request and on logout.
    /// </summary>
    internal static bool hasEntries = false;
    /// <summary>
    /// Time the last packet was received. RequestUserList returns false once nothing has arrived
    /// for more than 15 seconds.
    /// </summary>
    private static DateTime lastPR;
    private static int outDataCount = 0;
    /// <summary>
    /// Layout: 5 header bytes, a payload area at indexes 5–24, and the checksum at 25–26.
    /// outDataCount is the next write index.
    /// </summary>
    private static byte[] outData = new byte[27];

    /// <summary>
    /// Returns true only if both replies arrive within 10 seconds each, both pass the checksum, and
    /// the second reply carries 255 in byte 5. Message 0 sends the user name; its reply supplies
    /// the salt and seed. Message 1 sends SHA1(seed + stored hash).
    /// </summary>
    internal static bool Login()
    {
        int i;
        string tmpSaltStr;
        IPEndPoint remotePoint = new IPEndPoint(IPAddress.Any, 0);

        if (MainForm.settings.UserName.Length < 1 ||
            MainForm.settings.PasswordHash.Length < 1)
        {
            MessageBox.Show("Account settings are not complete.  Please run Options->File Locations... and correct this.", "Login failed.");
            return false;
        }
        if (MainForm.settings.Address.Length < 2)
        {
            MessageBox.Show("No address was supplied.  Please run Options->File Locations... and correct this.", "Login failed.");
            return false;
        }
        IPAddress[] ips = Dns.GetHostAddresses(MainForm.settings.Address);
        IPAddress rIP = ips[0];

        ep = new IPEndPoint(rIP, MainForm.settings.port);
        epAny = ep;

        // Binding to any local port and then calling Connect fixes the remote endpoint, so later
        // Send and Receive calls need no address.
        uc = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
        uc.Connect(ep);

        messageNum = 0;

        BuildPacketHeader(0, messageNum);

        ASCIIEncoding info = new ASCIIEncoding();

        byte[] strBytes = info.GetBytes(MainForm.settings.UserName);
        AppendPayload(strBytes, strBytes.Length);
        // The zero terminator is produced by overwriting strBytes[0] and appending just that one
        // byte.
        strBytes[0] = 0;
        AppendPayload(strBytes, 1);
        if (!SendPacket())
        {
            return false;
        }
        messageNum += 1;

        DateTime start = DateTime.Now;

        // Available counts the bytes queued on the socket. The loop pumps UI messages until a full
        // 27-byte reply is waiting, and gives up after 10 seconds.
        while (uc.Available < 27)
        {
            System.Windows.Forms.Application.DoEvents();

            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            if (diff.TotalSeconds > 10)
            {
                return false;
            }
        }
        buf = uc.Receive(ref remotePoint);
        if (buf == null || buf.Length < 27)
        {
            return false;
        }
        // The checksum covers bytes 0–24; its high byte must equal byte 25 and its low byte must
        // equal byte 26.
        ushort checkCode = Checksum.CheckSum(buf, 25, 65535);
        if (checkCode >> 8 != buf[25] ||
            (checkCode & 0x00ff) != buf[26])
        {
            return false;
        }
        for (i = 0; i < 16; i++)
        {
            bufSalt[i] = buf[i + 5];
        }
        for (i = 0; i < 4; i++)
        {
            bufUOSeed[i] = buf[i + 21];
        }
        // If the salt differs from the cached one, the stored hash no longer fits. The user is
        // asked for the password again, the hash is rebuilt, and the entered text is blanked.
        tmpSaltStr = Convert.ToBase64String(bufSalt);
        if (tmpSaltStr != MainForm.settings.Salt)
        {
            MainForm.settings.Salt = tmpSaltStr;
            PromptForm tmpForm = new PromptForm();
            tmpForm.ShowDialog();
            UpdatePasswordHash(tmpSaltStr, MainForm.settings.UserName, PromptForm.EnteredValue);
            PromptForm.EnteredValue = String.Empty;
        }
        outDataCount = 0;
        // The stored value decodes to a 20-byte SHA1 hash. It lands at indexes 4–23, after the
        // seed at indexes 0–3.
        bufPasswordByte = Convert.FromBase64String(MainForm.settings.PasswordHash);
        for (i = 0; i <  4; i++)
        {
            bufPasswordCombined[i] = bufUOSeed[i];
        }
        for (i = 0; i < 20; i++)
        {
            bufPasswordCombined[4 + i] = bufPasswordByte[i];
        }
        // The 20-byte result fills the payload area (indexes 5–24) exactly.
        bufPasswordByte = sha1.ComputeHash(bufPasswordCombined);
        BuildPacketHeader(1, messageNum);
        AppendPayload(bufPasswordByte, 20);
        if (!SendPacket())
        {
            return false;
        }
        messageNum += 1;

        start = DateTime.Now;
        while (uc.Available < 27)
        {
            System.Windows.Forms.Application.DoEvents();

            DateTime end = DateTime.Now;
            TimeSpan diff = end - start;
            if (diff.TotalSeconds > 10)
            {
                return false;
            }
        }
        buf = uc.Receive(ref remotePoint);
        if (buf == null || buf.Length < 27)
        {
            return false;
        }
        checkCode = Checksum.CheckSum(buf, 25, 65535);
        if (checkCode >> 8 != buf[25] ||
            (checkCode & 0x00ff) != buf[26])
        {
            return false;
        }
        // A value of 255 in byte 5 means the login was accepted; any other value is logged as a
        // failure.
        if (buf[5] != 255)
        {
            StreamWriter logfile = File.AppendText(MainForm.dataFolder + "\\Distro.log");
            logfile.WriteLine("\t" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() +
                                " Login failed.");
            logfile.Close();
            return false;
        }

        // The host version is read as 13 ASCII bytes starting at offset 7, with padding trimmed.
        String dataStr = System.Text.Encoding.ASCII.GetString(buf, 7, 13);
        dataStr = dataStr.Trim();

        StreamWriter loginLog = File.AppendText(MainForm.dataFolder + "\\Distro.log");
        loginLog.WriteLine("\t" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() +
                            " " + MainForm.settings.UserName + " logged in. Running version " + dataStr);
        loginLog.Close();

        // Starts the silence timer that RequestUserList checks.
        lastPR = DateTime.Now;
        return true;
    }

    /// <summary>
    /// Sends message 0x63 with 20 zero bytes twice, pumping UI messages in between. It does not
    /// check either send or wait for a reply, then closes the socket. After this, Login must run
    /// again before any other call.
    /// </summary>
    internal static void Logout()
    {
        int i;
        byte[] logOutPass = new byte[20];
        for (i = 0; i < 20; i++)
        {
            logOutPass[i] = 0x00;
        }

        BuildPacketHeader(0x63, messageNum);
        AppendPayload(logOutPass, 20);
        SendPacket();
        messageNum += 1;

        System.Windows.Forms.Application.DoEvents();

        BuildPacketHeader(0x63, messageNum);
        AppendPayload(logOutPass, 20);
        SendPacket();
        messageNum += 1;

        if (uc != null)
        {
            uc.Close();
        }
        uc = null;

        StreamWriter logfile = File.AppendText(MainForm.dataFolder + "\\Distro.log");
        logfile.WriteLine("\t" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() +
                            " Logged Out.");
        logfile.Close();

        hasEntries = false;
        return;
    }

    /// <summary>
    /// When x is not -1, sends message 5 and then drains every queued reply of at least 27 bytes.
    /// Each reply clears clients[1..maxResults-1] and refills those slots; slot 0 is never written
    /// here. Returns false if the send fails, if a reply holds more records than there are slots,
    /// or if more than 15 seconds pass without data. Every other path returns true, including a
    /// failed checksum.
    /// </summary>
    internal static bool RequestUserList(int x, int y, int facet, string name, int maxResults)
    {
        byte[] inData = new byte[20];

        int i, j, offset;
        IPEndPoint noPoint = new IPEndPoint(IPAddress.Any, 0);
        ushort checkCode;


        hasEntries = false;
        if (x != -1)
        {
            BuildPacketHeader(5, messageNum);

            // The facet is one byte; x and y are truncated to 16 bits and stored big-endian. For
            // example, x = 1500 becomes 0x05, 0xDC.
            inData[0] = (byte)facet;
            inData[1] = (byte)((x >> 8) & 0xff);
            inData[2] = (byte)(x & 0xff);
            inData[3] = (byte)((y >> 8) & 0xff);
            inData[4] = (byte)(y & 0xff);

            // At most 14 characters plus a terminator fit: 5 + 14 = 19, the last index of inData.
            // Each (byte) cast keeps only the low 8 bits of a character.
            if (name.Length > 14)
            {
                name = name.Substring(0, 14);
            }
            for (j = 0; j < name.Length; j++)
            {
                inData[5 + j] = (byte)name[j];
            }
            inData[5 + name.Length] = 0x00;

            AppendPayload(inData, 20);

            if (!SendPacket())
            {
                return false;
            }
            messageNum += 1;
        }

        String readString;

        // Reads only when a full packet is already queued, so this call never blocks waiting for
        // the host.
        if (uc.Available >= 27)
        {
            while (uc.Available >= 27)
            {
                bufLarge = uc.Receive(ref noPoint);
                lastPR = DateTime.Now;
                if (bufLarge == null || bufLarge.Length < 7)
                {
                    return true;
                }
                // For replies of any length, the checksum sits in the last two bytes and covers
                // everything before them.
                checkCode = Checksum.CheckSum(bufLarge, bufLarge.Length - 2, 65535);
                if (checkCode >> 8 != bufLarge[bufLarge.Length - 2] ||
                    (checkCode & 0x00ff) != bufLarge[bufLarge.Length - 1])
                {
                    return true;
                }
                hasEntries = true;
                offset = 5;
                int clientCount = 0;
                for (i = 1; i < maxResults; i++)
                {
                    MainForm.clients[i].Name = String.Empty;
                    MainForm.clients[i].Facet = 0;
                    MainForm.clients[i].X = 0;
                    MainForm.clients[i].Y = 0;
                }
                clientCount = 1;
                // The record count excludes the 5 header bytes and 2 checksum bytes. For example,
                // a 67-byte reply gives (67 - 7) / 20 = 3 records, starting at offsets 5, 25 and
                // 45.
                int count = (bufLarge.Length - 7) / 20;
                int j2, byteReadCount;
                for (i = 0; i < count; i++)
                {
                    byteReadCount = 0;
                    int tFacet = bufLarge[offset];
                    offset += 1;
                    int tX = (bufLarge[offset] << 8) + bufLarge[offset + 1];
                    offset += 2;
                    int tY = (bufLarge[offset] << 8) + bufLarge[offset + 1];
                    offset += 2;

                    // Counts the nonzero bytes among the 15 and decodes that many from the start,
                    // so the name is expected to be followed only by zero padding.
                    for (j2 = 0; j2 < 15; j2++)
                    {
                        bufName[j2] = bufLarge[offset];
                        if (bufLarge[offset] != 0)
                        {
                            byteReadCount++;
                        }
                        offset += 1;
                    }
                    readString = System.Text.Encoding.ASCII.GetString(bufName, 0, byteReadCount);

                    // The user's own entry is skipped and takes up no slot.
                    if (readString.CompareTo(MainForm.settings.UserName) == 0)
                    {
                        continue;
                    }
                    if (clientCount < maxResults)
                    {
                        MainForm.clients[clientCount].Name = readString;
                        MainForm.clients[clientCount].Facet = tFacet;
                        MainForm.clients[clientCount].X = tX;
                        MainForm.clients[clientCount].Y = tY;
                        clientCount++;
                    }
                    else
                    {
                        // Leaves the remaining records and any queued replies unread.
                        return false;
                    }
                }
            }
        }
        else
        {
            // With nothing queued, the only check is whether the last packet is older than 15
            // seconds.
            DateTime lastPing = DateTime.Now;
            if ((lastPing - lastPR).TotalSeconds > 15)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The first argument is the Base64 salt, not a hash. The method SHA1-hashes the 16 salt bytes,
    /// then the user name, then the password, keeping only the low byte of each character. It
    /// stores the result in settings as Base64 and zeroes the input buffer afterwards.
    /// </summary>
    internal static void UpdatePasswordHash(string hash, string uname, string pass)
    {
        byte[] sha1Data = new byte[16 + uname.Length + pass.Length];

        int chomp, i;
        byte[] hashBytes = Convert.FromBase64String(hash);

        chomp = 0;
        for (i = 0; i < 16; i++)
        {
            sha1Data[chomp] = hashBytes[i];
            chomp += 1;
        }

        for (i = 0; i < uname.Length; i++)
        {
            sha1Data[chomp] = (byte)uname[i];
            chomp += 1;
        }
        for (i = 0; i < pass.Length; i++)
        {
            sha1Data[chomp] = (byte)pass[i];
            chomp += 1;
        }
        bufPasswordByte = sha1.ComputeHash(sha1Data, 0, chomp);
        Array.Clear(sha1Data, 0, sha1Data.Length);
        MainForm.settings.PasswordHash = Convert.ToBase64String(bufPasswordByte);
    }

    /// <summary>
    /// Clearing all 27 bytes first means that unused payload bytes are zero when the checksum is
    /// taken. For example, messageCount 258 is written as 0, 0, 1, 2.
    /// </summary>
    internal static void BuildPacketHeader(byte messageID, uint messageCount)
    {
        Array.Clear(outData, 0, 27);

        outData[0] = messageID;
        outData[1] = (byte)((messageCount >> 24) & 0xff);
        outData[2] = (byte)((messageCount >> 16) & 0xff);
        outData[3] = (byte)((messageCount >> 8) & 0xff);
        outData[4] = (byte)(messageCount & 0xff);
        outDataCount = 5;
        return;
    }

    /// <summary>
    /// Writes from outDataCount onward, so it must follow BuildPacketHeader. SendPacket overwrites
    /// bytes 25–26 with the checksum.
    /// </summary>
    internal static void AppendPayload(byte[] data, int numBytes)
    {
        int i;
        for (i = 0; i < numBytes; i++)
        {
            outData[outDataCount] = data[i];
            outDataCount += 1;
        }
    }

    /// <summary>
    /// Always sends all 27 bytes, whatever outDataCount is. An exception from Send is logged and
    /// turned into a false return.
    /// </summary>
    internal static bool SendPacket()
    {
        bool retVal = true;
        ushort checkCode = Checksum.CheckSum(outData, 25, 65535);
        outData[25] = (byte)(checkCode >> 8);
        outData[26] = (byte)(checkCode & 0xff);
        try
        {
            uc.Send(outData, 27);
        }
        catch (Exception ex)
        {
            StreamWriter logfile = File.AppendText(MainForm.dataFolder + "\\Distro.log");
            logfile.WriteLine("\t" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() +
                                " Failed to communinicate with host - " + ex.ToString());
            logfile.Close();
            retVal = false;
        }
        return retVal;
    }
}
