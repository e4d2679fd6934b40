/*
 * Runs a small UDP login and position-sharing server behind a Windows Forms window that can hide
 * in the tray. Every datagram is 27 bytes: a type byte, a big-endian sequence number, a 20-byte
 * payload and a two-byte checksum. ReceivePackets passes each one to HandlePacket, which moves a
 * client slot through login steps 0, 1 and 2 and then records the client's facet and x/y position.
 * A second timer calls ProcessNextClient once per slot per tick; it frees slots idle for more than
 * 15 seconds and sends each logged-in client a list of all known positions. Settings and accounts
 * are loaded from XML files in the constructor and written back after the settings dialog closes.
 */
namespace UOCServer
{
    public sealed class Server : System.Windows.Forms.Form
    {
        /// <summary>
        /// In-memory list of Users records. A record's position in this list is the account index
        /// that ClientSlot.accountIndex stores in per-account mode.
        /// </summary>
        internal static System.Collections.ArrayList Accounts;
        private System.Net.IPEndPoint listenEndPoint;
        private System.Net.Sockets.Socket socket;
        /// <summary>
        /// Set by the constructor so the static SaveAccount can write to this window's log; a
        /// Server must have been constructed before SaveAccount is called.
        /// </summary>
        private static Server instance;
        /// <summary>
        /// Set only by the exit button. Without it, a user close only hides the window to the tray.
        /// </summary>
        private bool exitRequested;
        /// <summary>
        /// Round-robin cursor for ProcessNextClient, kept in 0..39. It wraps after the last slot.
        /// </summary>
        private int pollIndex;
        /// <summary>
        /// Shared write cursor for replyBuffer, broadcastBuffer and the global-mode hash input.
        /// Each of these must be finished before another one starts, because each begins by
        /// resetting this value.
        /// </summary>
        private int bufferLength;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox logListBox;
        private System.Windows.Forms.NotifyIcon trayIcon;
        private System.Windows.Forms.Button exitButton;
        private System.Windows.Forms.Button settingsButton;
        private System.Windows.Forms.Timer receiveTimer;
        private System.Windows.Forms.Timer broadcastTimer;
        /// <summary>
        /// Forty fixed slots. ClientSlot is a struct, so the code writes fields through clients[i]
        /// to change the array element in place.
        /// </summary>
        private ClientSlot[] clients = new ClientSlot[40];
        private System.Security.Cryptography.RNGCryptoServiceProvider random = new System.Security.Cryptography.RNGCryptoServiceProvider();
        /// <summary>
        /// Reply datagram: 5 header bytes, 20 payload bytes (indexes 5..24), then the checksum in
        /// bytes 25 and 26.
        /// </summary>
        private byte[] replyBuffer = new byte[27];
        /// <summary>
        /// Broadcast size is 5 header bytes, plus 40 entries of 20 bytes (1 facet, 2 x, 2 y, 15
        /// name), plus 2 checksum bytes: 5 + 800 + 2 = 807.
        /// </summary>
        private byte[] broadcastBuffer = new byte[807];

        public Server()
        {
            // The designer sets the tray icon visible, so it is hidden here until the window is
            // minimized or closed by the user.
            this.InitializeComponent();
            this.trayIcon.Visible = false;
            exitRequested = false;
            instance = this;
            Server.Accounts = new System.Collections.ArrayList();
            // Default port 11000 applies when no settings file exists. A loaded file replaces the
            // whole Options value, port included.
            Settings.port = 11000;
            // Settings are read first and accounts second, both from paths returned by
            // StringDecryptor.Decrypt. If either file is missing, the try block stops at that
            // file. So a missing settings file also skips loading accounts, and Accounts stays the
            // empty list created above. Other exceptions are not caught.
            try
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(Settings.GetType());
                using (System.IO.StreamReader reader = new System.IO.StreamReader(StringDecryptor.Decrypt(160628377)))
                {
                    Settings = (Options)serializer.Deserialize(reader);
                }
                // The ArrayList serializer needs Users listed as an extra type so the list's
                // elements can be deserialized as Users.
                serializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.ArrayList), new System.Type[] { typeof(Users) });
                using (System.IO.StreamReader reader = new System.IO.StreamReader(StringDecryptor.Decrypt(160628465)))
                {
                    Server.Accounts = (System.Collections.ArrayList)serializer.Deserialize(reader);
                }
            }
            catch (System.IO.FileNotFoundException)
            {
            }
        }

        internal static Options Settings = default(Options);
        /// <summary>
        /// A single SHA-1 instance is shared by salt derivation, password hashing and challenge
        /// checking.
        /// </summary>
        internal static System.Security.Cryptography.SHA1 hasher = new System.Security.Cryptography.SHA1CryptoServiceProvider();

        /// <summary>
        /// Opens the log file for append, writes one line (short date, separator, short time,
        /// separator, text), then closes it, so every call costs a file open. Once the list box
        /// holds more than 500 items it is emptied before the new item is added. Selecting the last
        /// item keeps the newest line in view.
        /// </summary>
        private void Log(string text)
        {
            System.IO.Stream stream = System.IO.File.Open(StringDecryptor.Decrypt(160628455), System.IO.FileMode.Append, System.IO.FileAccess.Write);
            System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
            System.DateTime now = System.DateTime.Now;
            writer.WriteLine(now.ToShortDateString() + StringDecryptor.Decrypt(160628440) + now.ToShortTimeString() + StringDecryptor.Decrypt(160628416) + text);
            writer.Close();
            if (this.logListBox.Items.Count > 500)
            {
                this.logListBox.Items.Clear();
            }
            this.logListBox.Items.Add(text);
            this.logListBox.SelectedIndex = this.logListBox.Items.Count - 1;
        }

        /// <summary>
        /// Must run before any timer tick uses the socket; the Load handler calls it before
        /// enabling the timers. It resets all 40 slots to free (accountIndex -1) and binds a UDP
        /// socket on every local address at Settings.port. Receive and send timeouts are 10 ms, so
        /// a call cannot stall the UI thread for long.
        /// </summary>
        private void StartServer()
        {
            for (int index = 0; index < 40; index++)
            {
                this.clients[index].accountIndex = -1;
                this.clients[index].protocolStep = 0;
                this.clients[index].lastSequence = 0u;
                this.clients[index].facet = this.clients[index].x = this.clients[index].y = 0;
                this.clients[index].userName = StringDecryptor.Decrypt(160628425);
                this.clients[index].remoteEndPoint = null;
            }
            this.listenEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, Server.Settings.port);
            this.socket = new System.Net.Sockets.Socket(this.listenEndPoint.Address.AddressFamily, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Debug, true);
            socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveTimeout, 10);
            socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.SendTimeout, 10);
            socket.Bind(this.listenEndPoint);
            // 0x80000000 | 0x18000000 | 12 gives the Winsock SIO_UDP_CONNRESET control code.
            // Passing false turns off reporting of ICMP port-unreachable as a connection reset on
            // later ReceiveFrom calls. Without this, one departed client could make the next
            // receive on this shared socket throw.
            uint ioctlIn = 2147483648u;
            uint ioctlVendor = 402653184u;
            uint udpConnectionReset = ioctlIn | ioctlVendor | 12u;
            byte[] optionValue = new byte[1];
            optionValue[0] = System.Convert.ToByte(false);
            this.socket.IOControl((int)udpConnectionReset, optionValue, null);
        }

        /// <summary>
        /// Called every 50 ms by the receive timer. It drains every queued datagram before
        /// returning. The 32-byte buffer is reused for each datagram and cleared by HandlePacket at
        /// the end of each call.
        /// </summary>
        private void ReceivePackets()
        {
            byte[] packet = new byte[32];
            System.Net.IPEndPoint anyEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
            System.Net.EndPoint sender = anyEndPoint;
            // Loops only while at least 27 bytes are queued. Each ReceiveFrom takes one datagram
            // and at most 27 bytes. A SocketException is logged, and the loop goes on with the
            // next datagram.
            while (socket.Available >= 27)
            {
                try
                {
                    if (this.socket.ReceiveFrom(packet, 27, System.Net.Sockets.SocketFlags.None, ref sender) > 0)
                    {
                        this.HandlePacket(ref packet, sender);
                    }
                }
                catch (System.Net.Sockets.SocketException exception)
                {
                    this.Log(exception.ToString());
                }
            }
        }

        /// <summary>
        /// Runs the per-client state machine. It finds the sender's slot by IP address and port,
        /// verifies the checksum, and creates a pending slot for a new sender. It rejects sequence
        /// numbers below the slot's lastSequence, then acts on protocolStep: 0 sends the salt and
        /// session token, 1 checks the login proof, 2 records the position. Each failure branch
        /// frees the slot so the client must start again from step 0.
        /// </summary>
        private void HandlePacket(ref byte[] packet, System.Net.EndPoint sender)
        {
            byte[] token = new byte[4];
            byte[] salt = new byte[16];
            byte[] hash = new byte[20];
            byte[] challenge = new byte[24];
            byte[] hashInput = new byte[128];
            // The received checksum sits in bytes 25 (high) and 26 (low), and is compared against
            // the value computed here over the bytes before it.
            ushort checksum = Checksum.CheckSum(packet, 25, 65535);
            int slot = -1;
            int index;
            for (index = 0; index < 40; index++)
            {
                // Only occupied slots (accountIndex other than -1) are matched, so freed slots,
                // whose endpoint is null, are never cast or compared.
                if (this.clients[index].accountIndex != -1
                    && ((System.Net.IPEndPoint)this.clients[index].remoteEndPoint).Address.Equals(((System.Net.IPEndPoint)sender).Address)
                    && ((System.Net.IPEndPoint)this.clients[index].remoteEndPoint).Port == ((System.Net.IPEndPoint)sender).Port)
                {
                    slot = index;
                    break;
                }
            }

            // A bad checksum drops the datagram. It also frees the sender's slot if it had one, so
            // a corrupted packet ends an existing session.
            if (checksum >> 8 != packet[25] || (checksum & 255) != packet[26])
            {
                Log(StringDecryptor.Decrypt(160628281));
                if (slot != -1)
                {
                    this.clients[slot].lastSequence = 0u;
                    this.clients[slot].protocolStep = 0;
                    this.clients[slot].accountIndex = -1;
                    this.clients[slot].facet = this.clients[slot].x = this.clients[slot].y = 0;
                    this.clients[slot].remoteEndPoint = null;
                    this.clients[slot].userName = StringDecryptor.Decrypt(160628425);
                }
                return;
            }

            if (slot == -1)
            {
                // A sender with no slot is accepted only if bytes 0..4 are zero, meaning type 0
                // with sequence 0, which is a fresh login request.
                for (index = 0; index < 5; index++)
                {
                    if (packet[index] != 0)
                    {
                        Log(StringDecryptor.Decrypt(160628267));
                        return;
                    }
                }

                Log(StringDecryptor.Decrypt(160628341) + sender.ToString());
                for (index = 0; index < 40; index++)
                {
                    if (this.clients[index].accountIndex == -1)
                    {
                        slot = index;
                        break;
                    }
                }

                if (slot == -1)
                {
                    Log(StringDecryptor.Decrypt(160628305));
                    return;
                }

                Log(StringDecryptor.Decrypt(160628300) + slot);
                // slot + 32768 marks the slot as taken but not yet tied to an account; slot 3, for
                // example, becomes 32771. Every check against 32768 treats such slots as pending,
                // and step 1 rejects them. The name is left as it was; step 0 sets it only when an
                // account is chosen.
                this.clients[slot].accountIndex = slot + 32768;
                this.clients[slot].remoteEndPoint = sender;
                this.clients[slot].protocolStep = 0;
                this.clients[slot].lastSequence = 0u;
                this.clients[slot].facet = this.clients[slot].x = this.clients[slot].y = 0;
            }

            // Refreshed for every datagram that passes the checksum. The staleness test in
            // ProcessNextClient uses this time, even if the datagram is later rejected by the
            // sequence check.
            this.clients[slot].lastActivity = System.DateTime.Now;
            // Sequence is big-endian in bytes 1..4; bytes 00 00 01 02, for example, give 258.
            // During steps 0 and 1, lastSequence is the server's own reply counter. From step 2 on
            // it is the last sequence number the client sent.
            uint sequence = (uint)packet[1] << 24 | (uint)packet[2] << 16 | (uint)packet[3] << 8 | packet[4];
            if (sequence < clients[slot].lastSequence)
            {
                Log(StringDecryptor.Decrypt(160628625) + sequence + StringDecryptor.Decrypt(160628611) + clients[slot].lastSequence);
                return;
            }

            // A type-0 packet at any later step restarts the login at step 0 on the same slot.
            if (clients[slot].protocolStep != 0 && packet[0] == 0)
            {
                clients[slot].protocolStep = 0;
            }

            string saltSource;
            int end;
            switch (clients[slot].protocolStep)
            {
                case 0:
                    if (packet[0] == 0)
                    {
                        // The name runs from byte 5 up to the first zero byte, at most 20 bytes
                        // (up to index 24). Here "end" finishes at the index just past the name.
                        for (end = 5; packet[end] != 0 && end < 25; end++)
                        {
                        }
                        string name = System.Text.Encoding.ASCII.GetString(packet, 5, end - 5);
                        // Per-account mode: the name is looked up in Accounts, and the stored salt
                        // from that record is sent.
                        if (!Server.Settings.@global)
                        {
                            int accountIndex = 0;
                            foreach (Users account in Server.Accounts)
                            {
                                if (account.name == name)
                                {
                                    clients[slot].accountIndex = accountIndex;
                                    clients[slot].userName = name;
                                    salt = System.Convert.FromBase64String(account.salt);
                                    Log(StringDecryptor.Decrypt(160628621) + name + StringDecryptor.Decrypt(160628734) + clients[slot].accountIndex + StringDecryptor.Decrypt(160628714) + slot);
                                    break;
                                }

                                accountIndex++;
                            }

                            // An unknown name (still pending) or a name equal to the empty-slot
                            // placeholder gets 16 random salt bytes. This gives the client a reply
                            // of the same shape, but step 1 will reject the slot.
                            if (clients[slot].accountIndex >= 32768 || name.CompareTo(StringDecryptor.Decrypt(160628425)) == 0)
                            {
                                Log(StringDecryptor.Decrypt(160628695) + name);
                                random.GetBytes(salt);
                            }

                            // If another slot with a different account index already uses this
                            // user name, the salt is also replaced with random bytes.
                            for (index = 0; index < 40; index++)
                            {
                                if (index != slot && clients[index].accountIndex != clients[slot].accountIndex && clients[index].userName == clients[slot].userName)
                                {
                                    random.GetBytes(salt);
                                    Log(StringDecryptor.Decrypt(160628481) + index);
                                }
                            }
                        }
                        else
                        {
                            // Global mode has no account list. The new slot gets one more than the
                            // highest bound index among the slots, or 0 when none is bound: with
                            // other slots at 0 and 2 and the rest free, the result is 3. Pending
                            // values of 32768 and above are ignored.
                            int nextIndex = -1;
                            for (index = 0; index < 40; index++)
                            {
                                if (clients[index].accountIndex >= nextIndex && clients[index].accountIndex < 32768)
                                {
                                    nextIndex = clients[index].accountIndex + 1;
                                }
                            }

                            clients[slot].accountIndex = nextIndex;
                            clients[slot].userName = name;
                            // The salt is the SHA-1 of a fixed prefix, the port and the name. Only
                            // its first 16 bytes are sent. SaveAccount and step 1 derive it the
                            // same way, so they agree.
                            saltSource = string.Concat(StringDecryptor.Decrypt(160628568), Settings.port, name);
                            salt = hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(saltSource));
                            Log(StringDecryptor.Decrypt(160628621) + name + StringDecryptor.Decrypt(160628734) + clients[slot].accountIndex + StringDecryptor.Decrypt(160628714) + slot);
                        }

                        // The 4 random bytes become sessionToken, high byte first. Step 1 turns it
                        // back into bytes to rebuild the challenge.
                        random.GetBytes(token);
                        clients[slot].sessionToken = (uint)token[0] << 24 | (uint)token[1] << 16 | (uint)token[2] << 8 | token[3];
                        // Reply type 0 is laid out as the header with the server counter, then 16
                        // salt bytes, then 4 token bytes: 5 + 16 + 4 = 25 bytes, which ends
                        // exactly where the checksum starts.
                        BeginReply(0, clients[slot].lastSequence);
                        AppendReply(salt, 16);
                        AppendReply(token, 4);
                        SendReply(this.clients[slot].remoteEndPoint);
                        System.Array.Clear(salt, 0, salt.Length);
                        System.Array.Clear(token, 0, token.Length);
                        this.clients[slot].lastSequence++;
                        this.clients[slot].protocolStep++;
                    }

                    break;
                case 1:
                    // Any packet type other than 1 at this step frees the slot without a reply.
                    if (packet[0] != 1)
                    {
                        clients[slot].protocolStep = 0;
                        clients[slot].lastSequence = 0u;
                        clients[slot].accountIndex = -1;
                        clients[slot].remoteEndPoint = null;
                        clients[slot].y = clients[slot].x = clients[slot].facet = 0;
                        clients[slot].userName = StringDecryptor.Decrypt(160628425);
                    }
                    else if (clients[slot].accountIndex >= 32768)
                    {
                        BeginReply(1, clients[slot].lastSequence);
                        token[0] = 255;
                        AppendReply(token, 1);
                        SendReply(this.clients[slot].remoteEndPoint);
                        clients[slot].protocolStep = 0;
                        clients[slot].lastSequence = 0u;
                        clients[slot].accountIndex = -1;
                        clients[slot].y = clients[slot].x = clients[slot].facet = 0;
                        clients[slot].remoteEndPoint = null;
                        clients[slot].userName = StringDecryptor.Decrypt(160628425);
                        Log(StringDecryptor.Decrypt(160628552));
                    }
                    else
                    {
                        // The challenge is the 4 token bytes followed by the 20-byte password
                        // hash. The client must send SHA-1 of it in bytes 5..24.
                        challenge[0] = (byte)(clients[slot].sessionToken >> 24 & 255u);
                        challenge[1] = (byte)(clients[slot].sessionToken >> 16 & 255u);
                        challenge[2] = (byte)(clients[slot].sessionToken >> 8 & 255u);
                        challenge[3] = (byte)(clients[slot].sessionToken & 255u);
                        if (!Server.Settings.@global)
                        {
                            // accountIndex here is a position in Accounts, set in step 0. Changes
                            // to the list between steps 0 and 1 would change which record it
                            // points to.
                            Users account = (Users)Server.Accounts[clients[slot].accountIndex];
                            hash = System.Convert.FromBase64String(account.PasswordHash);
                        }
                        else
                        {
                            saltSource = string.Concat(StringDecryptor.Decrypt(160628568), Settings.port, clients[slot].userName);
                            salt = hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(saltSource));
                            // Global mode builds the password hash on the fly: 16 salt bytes, then
                            // the name, then the shared password. Each char is cast to a byte,
                            // keeping its low 8 bits. This matches the layout SaveAccount uses.
                            hashInput = new byte[16 + clients[slot].userName.Length + Settings.globalpw.Length];
                            bufferLength = 0;
                            for (index = 0; index < 16; index++)
                            {
                                hashInput[bufferLength] = salt[index];
                                bufferLength++;
                            }

                            for (index = 0; index < clients[slot].userName.Length; index++)
                            {
                                hashInput[bufferLength] = (byte)clients[slot].userName[index];
                                bufferLength++;
                            }

                            for (index = 0; index < Settings.globalpw.Length; index++)
                            {
                                hashInput[bufferLength] = (byte)Settings.globalpw[index];
                                bufferLength++;
                            }

                            hash = hasher.ComputeHash(hashInput, 0, bufferLength);
                        }

                        for (index = 0; index < 20; index++)
                        {
                            challenge[4 + index] = hash[index];
                        }

                        hash = hasher.ComputeHash(challenge);
                        // Both 20-byte values are compared as Base64 strings. Equal strings mean
                        // equal bytes.
                        if (System.Convert.ToBase64String(packet, 5, 20) == System.Convert.ToBase64String(hash))
                        {
                            Log(StringDecryptor.Decrypt(160627903) + clients[slot].userName + StringDecryptor.Decrypt(160627887) + clients[slot].accountIndex);
                            // The success reply carries 255 and then the low byte of the account
                            // index; failure sends 0 then 255.
                            token[0] = 255;
                            token[1] = (byte)clients[slot].accountIndex;
                            // Any other slot bound to the same account is freed, so each account
                            // keeps at most one session. That session is the newest one.
                            for (index = 0; index < 40; index++)
                            {
                                if (index != slot && clients[index].accountIndex == clients[slot].accountIndex)
                                {
                                    clients[index].protocolStep = 0;
                                    clients[index].lastSequence = 0u;
                                    clients[index].accountIndex = -1;
                                    clients[index].remoteEndPoint = null;
                                    clients[index].y = clients[index].x = clients[index].facet = 0;
                                    clients[index].userName = StringDecryptor.Decrypt(160628425);
                                    Log(StringDecryptor.Decrypt(160628542) + index);
                                }
                            }
                        }
                        else
                        {
                            Log(StringDecryptor.Decrypt(160627903) + clients[slot].userName + StringDecryptor.Decrypt(160627846));
                            token[0] = 0;
                            token[1] = 255;
                        }

                        // On success the assembly version string follows the two status bytes. It
                        // must fit in the 18 remaining payload bytes before the checksum at index
                        // 25.
                        byte[] versionBytes = System.Text.Encoding.UTF8.GetBytes(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                        BeginReply(1, clients[slot].lastSequence);
                        AppendReply(token, 2);
                        if (token[0] == 255)
                        {
                            AppendReply(versionBytes, versionBytes.Length);
                        }

                        SendReply(clients[slot].remoteEndPoint);
                        // Success moves the slot to step 2. A wrong proof frees the slot after the
                        // failure reply has been sent.
                        if (token[0] == 255)
                        {
                            this.clients[slot].lastSequence++;
                            this.clients[slot].protocolStep++;
                        }
                        else
                        {
                            clients[slot].lastSequence = 0u;
                            clients[slot].protocolStep = 0;
                            clients[slot].accountIndex = -1;
                            clients[slot].y = clients[slot].x = clients[slot].facet = 0;
                            clients[slot].remoteEndPoint = null;
                            clients[slot].userName = StringDecryptor.Decrypt(160628425);
                        }
                    }

                    break;
                case 2:
                    // In step 2 only type-5 position packets are accepted; any other type logs the
                    // user name and frees the slot.
                    if (packet[0] != 5)
                    {
                        Log(StringDecryptor.Decrypt(160627961) + clients[slot].userName);
                        clients[slot].lastSequence = 0u;
                        clients[slot].protocolStep = 0;
                        clients[slot].accountIndex = -1;
                        clients[slot].y = clients[slot].x = clients[slot].facet = 0;
                        clients[slot].remoteEndPoint = null;
                        clients[slot].userName = StringDecryptor.Decrypt(160628425);
                    }
                    else
                    {
                        // The facet is in byte 5, and x and y are big-endian in bytes 6-7 and 8-9.
                        // For example, 01 2C in bytes 6-7 gives x = 300. A position of 0,0 leaves
                        // the client out of broadcasts.
                        clients[slot].facet = packet[5];
                        clients[slot].x = (packet[6] << 8) + packet[7];
                        clients[slot].y = (packet[8] << 8) + packet[9];
                        // From here on the client's own sequence numbers are stored, so later
                        // packets must not go backwards.
                        clients[slot].lastSequence = sequence;
                    }

                    break;

                default:
                    Log(StringDecryptor.Decrypt(160627910) + clients[slot].protocolStep);
                    clients[slot].lastSequence = 0u;
                    clients[slot].protocolStep = 0;
                    clients[slot].accountIndex = -1;
                    clients[slot].facet = clients[slot].x = clients[slot].y = 0;
                    clients[slot].remoteEndPoint = null;
                    clients[slot].userName = StringDecryptor.Decrypt(160628425);
                    break;
            }

            // Clears the shared receive buffer. Leftover bytes from this datagram cannot mix with
            // the next one read into it.
            System.Array.Clear(packet, 0, packet.Length);
        }

        /// <summary>
        /// Handles one slot per call and always advances pollIndex by one. The broadcast timer
        /// calls it 40 times per 250 ms tick, so each tick visits all 40 slots once.
        /// </summary>
        private void ProcessNextClient()
        {
            System.DateTime now = System.DateTime.Now;
            System.TimeSpan idle = now - clients[pollIndex].lastActivity;
            // Any occupied slot, pending ones included (accountIndex >= 0), is freed after more
            // than 15 seconds without a datagram that passed the checksum.
            if (clients[pollIndex].accountIndex >= 0 && idle.TotalSeconds > 15d)
            {
                Log(StringDecryptor.Decrypt(160627750) + clients[pollIndex].accountIndex + StringDecryptor.Decrypt(160627735) + clients[pollIndex].userName + StringDecryptor.Decrypt(160627712));
                clients[pollIndex].lastSequence = 0u;
                clients[pollIndex].protocolStep = 0;
                clients[pollIndex].accountIndex = -1;
                clients[pollIndex].facet = clients[pollIndex].x = clients[pollIndex].y = 0;
                clients[pollIndex].remoteEndPoint = null;
                clients[pollIndex].userName = StringDecryptor.Decrypt(160628425);
                pollIndex++;
                if (pollIndex >= 40)
                {
                    pollIndex = 0;
                }

                return;
            }

            // Only logged-in slots at step 2 receive a broadcast. Free and pending slots are
            // skipped.
            if (clients[pollIndex].accountIndex == -1 || clients[pollIndex].accountIndex >= 32768 || clients[pollIndex].protocolStep != 2)
            {
                pollIndex++;
                if (pollIndex >= 40)
                {
                    pollIndex = 0;
                }

                return;
            }

            // The header carries the recipient's last received sequence. Each slot with a nonzero
            // position, the recipient included, adds a 20-byte entry. With two such slots the
            // packet is 5 + 40 + 2 checksum = 47 bytes.
            BeginBroadcast(5, this.clients[pollIndex].lastSequence);
            for (int index = 0; index < 40; index++)
            {
                if (clients[index].x != 0 || clients[index].y != 0)
                {
                    AppendBroadcastByte((byte)clients[index].facet);
                    AppendBroadcastUInt16((ushort)clients[index].x);
                    AppendBroadcastUInt16((ushort)clients[index].y);
                    AppendBroadcastString(clients[index].userName, 15);
                }
            }

            SendBroadcast(this.clients[pollIndex].remoteEndPoint);
            pollIndex++;
            if (pollIndex >= 40)
            {
                pollIndex = 0;
            }
        }

        /// <summary>
        /// Starts a reply: zeroes all 27 bytes, writes the type and a big-endian sequence, and
        /// resets bufferLength to 5. Call AppendReply next, then SendReply.
        /// </summary>
        private void BeginReply(byte type, uint sequence)
        {
            System.Array.Clear(replyBuffer, 0, replyBuffer.Length);
            replyBuffer[0] = type;
            replyBuffer[1] = (byte)(sequence >> 24 & 255u);
            replyBuffer[2] = (byte)(sequence >> 16 & 255u);
            replyBuffer[3] = (byte)(sequence >> 8 & 255u);
            replyBuffer[4] = (byte)(sequence & 255u);
            this.bufferLength = 5;
        }

        /// <summary>
        /// Copies the first count bytes of data at the cursor. Callers keep the total at or below
        /// 25 so the checksum bytes stay free.
        /// </summary>
        private void AppendReply(byte[] data, int count)
        {
            for (int index = 0; index < count; index++)
            {
                replyBuffer[bufferLength] = data[index];
                bufferLength++;
            }
        }

        /// <summary>
        /// Same header layout as BeginReply, but on the 807-byte broadcast buffer, which is sent
        /// with its actual length.
        /// </summary>
        private void BeginBroadcast(byte type, uint sequence)
        {
            System.Array.Clear(broadcastBuffer, 0, broadcastBuffer.Length);
            broadcastBuffer[0] = type;
            broadcastBuffer[1] = (byte)(sequence >> 24 & 255u);
            broadcastBuffer[2] = (byte)(sequence >> 16 & 255u);
            broadcastBuffer[3] = (byte)(sequence >> 8 & 255u);
            broadcastBuffer[4] = (byte)(sequence & 255u);
            this.bufferLength = 5;
        }

        private void AppendBroadcastByte(byte value)
        {
            broadcastBuffer[bufferLength] = value;
            bufferLength++;
        }

        private void AppendBroadcastUInt16(ushort value)
        {
            broadcastBuffer[bufferLength] = (byte)(value >> 8 & 255);
            bufferLength++;
            broadcastBuffer[bufferLength] = (byte)(value & 255);
            bufferLength++;
        }

        /// <summary>
        /// Writes a fixed-width field: at most length-1 characters, then zero padding to exactly
        /// length bytes, so there is always at least one terminating zero. With length 15, a
        /// 19-character name keeps 14 characters plus one zero. Each char is cast to a byte,
        /// keeping its low 8 bits.
        /// </summary>
        private void AppendBroadcastString(string text, int length)
        {
            if (text.Length > length - 1)
            {
                text = text.Substring(0, length - 1);
            }

            int written = 0;
            for (int index = 0; index < text.Length; index++)
            {
                broadcastBuffer[bufferLength] = (byte)text[index];
                bufferLength++;
                written++;
            }

            for (; written < length; written++)
            {
                broadcastBuffer[bufferLength] = 0;
                bufferLength++;
            }
        }

        /// <summary>
        /// Always sends all 27 bytes, whatever bufferLength is. The checksum is computed over the
        /// fixed 25-byte region and stored high byte first in bytes 25 and 26.
        /// </summary>
        private void SendReply(System.Net.EndPoint target)
        {
            ushort checksum = Checksum.CheckSum(replyBuffer, 25, 65535);
            replyBuffer[25] = (byte)(checksum >> 8);
            replyBuffer[26] = (byte)(checksum & 255);
            socket.SendTo(replyBuffer, target);
        }

        /// <summary>
        /// The checksum is computed over the bytes written so far and appended after them. Only
        /// that many bytes are sent, so the length depends on how many positions were added.
        /// </summary>
        private void SendBroadcast(System.Net.EndPoint target)
        {
            ushort checksum = Checksum.CheckSum(broadcastBuffer, bufferLength, 65535);
            broadcastBuffer[bufferLength] = (byte)(checksum >> 8);
            bufferLength++;
            broadcastBuffer[bufferLength] = (byte)(checksum & 255);
            bufferLength++;
            socket.SendTo(broadcastBuffer, bufferLength, System.Net.Sockets.SocketFlags.None, target);
        }

        /// <summary>
        /// Adds or updates an account in the in-memory list only; the list is written to disk in
        /// OnSettingsClick. The salt is the SHA-1 of the fixed prefix, port and name, so the same
        /// name and port always give the same salt. The hash covers 16 salt bytes, then the name,
        /// then the password, each char cast to a byte. The salt therefore depends on Settings.port
        /// at the time of the call.
        /// </summary>
        internal static void SaveAccount(string name, string password)
        {
            int accountIndex = 0;
            byte[] passwordHash = new byte[20];
            byte[] salt = new byte[16];
            byte[] hashInput = new byte[16 + name.Length + password.Length];
            int length, position;
            string saltSource;
            foreach (Users account in Accounts)
            {
                if (account.name == name)
                {
                    saltSource = string.Concat(StringDecryptor.Decrypt(160628568), Settings.port, name);
                    salt = hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(saltSource));
                    length = 0;
                    for (position = 0; position < 16; position++)
                    {
                        hashInput[length] = salt[position];
                        length++;
                    }

                    for (position = 0; position < name.Length; position++)
                    {
                        hashInput[length] = (byte)name[position];
                        length++;
                    }

                    for (position = 0; position < password.Length; position++)
                    {
                        hashInput[length] = (byte)password[position];
                        length++;
                    }

                    passwordHash = hasher.ComputeHash(hashInput, 0, length);
                    System.Array.Clear(hashInput, 0, hashInput.Length);
                    // Users is a struct, so the changed copy has to be stored back into the list;
                    // changing the copy alone would leave the list unchanged.
                    Users existing = (Users)Accounts[accountIndex];
                    // Here all 20 SHA-1 bytes are stored, while a new account stores only 16. Step
                    // 0 sends just the first 16 either way.
                    existing.salt = System.Convert.ToBase64String(salt);
                    existing.PasswordHash = System.Convert.ToBase64String(passwordHash);
                    Accounts[accountIndex] = existing;
                    instance.Log(StringDecryptor.Decrypt(160627838) + name);
                    return;
                }

                accountIndex++;
            }

            saltSource = string.Concat(StringDecryptor.Decrypt(160628568), Settings.port, name);
            salt = hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(saltSource));
            length = 0;
            for (position = 0; position < 16; position++)
            {
                hashInput[length] = salt[position];
                length++;
            }

            for (position = 0; position < name.Length; position++)
            {
                hashInput[length] = (byte)name[position];
                length++;
            }

            for (position = 0; position < password.Length; position++)
            {
                hashInput[length] = (byte)password[position];
                length++;
            }

            passwordHash = hasher.ComputeHash(hashInput, 0, length);
            System.Array.Clear(hashInput, 0, hashInput.Length);
            Users created = new Users();
            created.name = name;
            created.salt = System.Convert.ToBase64String(salt, 0, 16);
            created.PasswordHash = System.Convert.ToBase64String(passwordHash);
            Accounts.Add(created);
            instance.Log(StringDecryptor.Decrypt(160627794) + name);
        }

        /// <summary>
        /// Tick handler for the 50 ms receive timer. Windows Forms timers run on the UI thread, so
        /// this never overlaps the broadcast tick or UI events.
        /// </summary>
        private void OnReceiveTimerTick(object sender, System.EventArgs e)
        {
            this.ReceivePackets();
        }

        /// <summary>
        /// Once the settings dialog closes, settings and accounts are written to the same two files
        /// the constructor reads. FileMode.Create replaces any earlier contents.
        /// </summary>
        private void OnSettingsClick(object sender, System.EventArgs e)
        {
            ServerSettingsForm form = new ServerSettingsForm();
            form.ShowDialog();
            form.Dispose();
            System.IO.FileStream stream = new System.IO.FileStream(StringDecryptor.Decrypt(160628377), System.IO.FileMode.Create, System.IO.FileAccess.Write);
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(Settings.GetType());
            serializer.Serialize(stream, Settings);
            stream.Close();
            stream = new System.IO.FileStream(StringDecryptor.Decrypt(160628465), System.IO.FileMode.Create, System.IO.FileAccess.Write);
            serializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.ArrayList), new System.Type[] { typeof(Users) });
            serializer.Serialize(stream, Server.Accounts);
            stream.Close();
        }

        /// <summary>
        /// A user close that was not started by the exit button is cancelled and the window is
        /// hidden to the tray. Other close reasons go ahead and hide the tray icon.
        /// </summary>
        private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (e.CloseReason == System.Windows.Forms.CloseReason.UserClosing && !this.exitRequested)
            {
                e.Cancel = true;
                this.Visible = false;
                this.trayIcon.Visible = true;
                ShowInTaskbar = false;
                return;
            }

            this.trayIcon.Visible = false;
        }

        /// <summary>
        /// Minimizing hides the window and shows the tray icon instead of a taskbar entry.
        /// Double-clicking the tray icon brings the window back.
        /// </summary>
        private void OnDeactivate(object sender, System.EventArgs e)
        {
            if (WindowState == System.Windows.Forms.FormWindowState.Minimized)
            {
                this.Hide();
                this.Visible = false;
                this.trayIcon.Visible = true;
                ShowInTaskbar = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires the handlers. The Load handler logs a start message, calls
        /// StartServer, then enables the 50 ms receive timer and the 250 ms broadcast timer. The
        /// exit button sets exitRequested before Close, so OnFormClosing lets the close through.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Server));
            this.logListBox = new System.Windows.Forms.ListBox();
            this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.exitButton = new System.Windows.Forms.Button();
            this.settingsButton = new System.Windows.Forms.Button();
            this.receiveTimer = new System.Windows.Forms.Timer(this.components);
            this.broadcastTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            this.logListBox.FormattingEnabled = true;
            this.logListBox.Location = new System.Drawing.Point(12, 12);
            this.logListBox.Name = StringDecryptor.Decrypt(160628157);
            this.logListBox.Size = new System.Drawing.Size(268, 173);
            this.logListBox.TabIndex = 0;
            this.trayIcon.Icon = (System.Drawing.Icon)resources.GetObject(StringDecryptor.Decrypt(160628140));
            this.trayIcon.Text = StringDecryptor.Decrypt(160628099);
            this.trayIcon.Visible = true;
            this.trayIcon.MouseDoubleClick += (object sender, System.Windows.Forms.MouseEventArgs e) =>
            {
                Show();
                Visible = true;
                this.trayIcon.Visible = false;
                ShowInTaskbar = true;
                WindowState = System.Windows.Forms.FormWindowState.Normal;
            };
            this.exitButton.Location = new System.Drawing.Point(205, 198);
            this.exitButton.Name = StringDecryptor.Decrypt(160628211);
            this.exitButton.Size = new System.Drawing.Size(75, 23);
            this.exitButton.TabIndex = 1;
            this.exitButton.Text = StringDecryptor.Decrypt(160628193);
            this.exitButton.UseVisualStyleBackColor = true;
            this.exitButton.Click += (object sender, System.EventArgs e) =>
            {
                this.exitRequested = true;
                Close();
            };
            this.settingsButton.Location = new System.Drawing.Point(12, 198);
            this.settingsButton.Name = StringDecryptor.Decrypt(160628204);
            this.settingsButton.Size = new System.Drawing.Size(75, 23);
            this.settingsButton.TabIndex = 2;
            this.settingsButton.Text = StringDecryptor.Decrypt(160628186);
            this.settingsButton.UseVisualStyleBackColor = true;
            this.settingsButton.Click += new System.EventHandler(OnSettingsClick);
            this.receiveTimer.Tick += new System.EventHandler(OnReceiveTimerTick);
            this.broadcastTimer.Tick += (object sender, System.EventArgs e) =>
            {
                for (int index = 0; index < 40; index++)
                {
                    ProcessNextClient();
                }
            };
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 233);
            this.Controls.Add(this.settingsButton);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.logListBox);
            this.Icon = (System.Drawing.Icon)resources.GetObject(StringDecryptor.Decrypt(160628171));
            this.Name = StringDecryptor.Decrypt(160628028);
            this.Text = StringDecryptor.Decrypt(160628099);
            this.Deactivate += new System.EventHandler(OnDeactivate);
            this.Load += (object sender, System.EventArgs e) =>
            {
                this.Log(StringDecryptor.Decrypt(160627780));
                StartServer();
                this.receiveTimer.Interval = 50;
                this.receiveTimer.Enabled = true;
                this.broadcastTimer.Interval = 250;
                this.broadcastTimer.Enabled = true;
            };
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(OnFormClosing);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// State for one connection slot, reset field by field wherever a slot is freed.
        /// </summary>
        private struct ClientSlot
        {
            /// <summary>
            /// -1 means free, 32768 plus the slot number means pending, and any other value is the
            /// bound account index.
            /// </summary>
            public int accountIndex;
            public System.Net.EndPoint remoteEndPoint;
            /// <summary>
            /// Sequence counter: during login the server's reply count, and at step 2 the client's
            /// latest sequence number.
            /// </summary>
            public uint lastSequence;
            public int facet;
            public int x;
            public int y;
            public string userName;
            /// <summary>
            /// Login step: 0 expects a type-0 request, 1 expects a type-1 proof, and 2 accepts
            /// type-5 positions.
            /// </summary>
            public int protocolStep;
            public System.DateTime lastActivity;
            public uint sessionToken;
        }

        [System.Serializable]
        public struct Options
        {
            public string address;
            public int port;
            public bool @global;
            public string globalpw;
        }

        /// <summary>
        /// One stored account: the name, and the Base64 salt and password hash. PasswordHash is
        /// written to XML as the element "v".
        /// </summary>
        [System.Serializable]
        public struct Users
        {
            public string name;
            public string salt;
            [System.Xml.Serialization.XmlElement("v")]
            public string PasswordHash;
        }
    }
}
