using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// <summary>Plays the server's side of the protocol on a loopback UDP socket.</summary>
public class ClientLinkTests : IDisposable
{
    const string User = "alice";
    readonly UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
    IPEndPoint client;

    public ClientLinkTests()
    {
        peer.Client.ReceiveTimeout = 5000;
        MainForm.dataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "uoc-link")).FullName;
    }

    public void Dispose()
    {
        peer.Close();
    }

    byte[] Receive()
    {
        byte[] b = peer.Receive(ref client);
        ushort crc = Checksum.CheckSum(b, b.Length - 2, 65535);
        Assert.Equal(new[] { (byte)(crc >> 8), (byte)crc }, b.Skip(b.Length - 2));
        return b;
    }

    void Send(byte[] b, bool goodCrc = true)
    {
        ushort crc = (ushort)(Checksum.CheckSum(b, b.Length - 2, 65535) ^ (goodCrc ? 0 : 1));
        b[b.Length - 2] = (byte)(crc >> 8);
        b[b.Length - 1] = (byte)crc;
        peer.Send(b, b.Length, client);
    }

    bool LogIn(string password)
    {
        string port = ((IPEndPoint)peer.Client.LocalEndPoint).Port.ToString();
        var known = OptionsFormTests.SaltAndHash(port, User, "secret");
        var typed = OptionsFormTests.SaltAndHash(port, User, password);
        MainForm.settings = new Options { Address = "127.0.0.1", port = int.Parse(port), UserName = User, Salt = typed.Salt, PasswordHash = typed.Hash };
        Task server = Task.Run(() =>
        {
            byte[] hello = Receive();
            Assert.Equal(new byte[5], hello.Take(5));
            Assert.Equal(User + "\0", Encoding.ASCII.GetString(hello, 5, User.Length + 1));
            byte[] seed = { 9, 8, 7, 6 }, r = new byte[27];
            Convert.FromBase64String(known.Salt).CopyTo(r, 5);
            seed.CopyTo(r, 21);
            Send(r);
            byte[] proof = Receive();
            byte[] expected = SHA1.Create().ComputeHash(seed.Concat(Convert.FromBase64String(known.Hash)).ToArray());
            r = new byte[27];
            r[0] = 1;
            if (proof[0] == 1 && proof.Skip(5).Take(20).SequenceEqual(expected))
            {
                r[5] = 255;
                Encoding.ASCII.GetBytes("1.0.0.0").CopyTo(r, 7);
            }
            else
                r[6] = 255;
            Send(r);
        });
        bool ok = ClientLink.Login();
        server.Wait();
        return ok;
    }

    static byte[] List(params (int f, int x, int y, string name)[] users)
    {
        byte[] b = new byte[5 + users.Length * 20 + 2];
        b[0] = 5;
        for (int i = 0, o = 5; i < users.Length; i++, o += 20)
        {
            b[o] = (byte)users[i].f;
            b[o + 1] = (byte)(users[i].x >> 8);
            b[o + 2] = (byte)users[i].x;
            b[o + 3] = (byte)(users[i].y >> 8);
            b[o + 4] = (byte)users[i].y;
            Encoding.ASCII.GetBytes(users[i].name).CopyTo(b, o + 5);
        }
        return b;
    }

    static void ReadList()
    {
        UdpClient uc = (UdpClient)typeof(ClientLink).GetField("uc", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Stopwatch sw = Stopwatch.StartNew();
        while (uc.Available < 27 && sw.ElapsedMilliseconds < 5000)
            Thread.Sleep(5);
        Assert.True(uc.Available >= 27);
        ClientLink.RequestUserList(-1, -1, -1, "", 40);
    }

    static (string, int, int, int) Record(int i)
    {
        PlayerRecord c = MainForm.clients[i];
        return (c.Name, c.Facet, c.X, c.Y);
    }

    [Fact]
    public void LoginSendsPositionAndListFillsOtherUsers()
    {
        Assert.True(LogIn("secret"));
        MainForm.clients[2].Name = "stale";
        ClientLink.RequestUserList(1234, 2345, 3, User, 40);
        byte[] pos = Receive();
        Assert.Equal(5, pos[0]);
        Assert.True((pos[1] << 24 | pos[2] << 16 | pos[3] << 8 | pos[4]) >= 2);
        Assert.Equal(new[] { 3, 1234, 2345 }, new[] { pos[5], pos[6] << 8 | pos[7], pos[8] << 8 | pos[9] });

        Send(List((3, 1234, 2345, User), (1, 700, 800, "bob")));
        ReadList();
        Assert.True(ClientLink.hasEntries);
        Assert.Equal(("bob", 1, 700, 800), Record(1));
        Assert.Equal(new[] { "bob" }, MainForm.clients.Skip(1).Select(c => c.Name).Where(n => !string.IsNullOrEmpty(n)));

        ClientLink.Logout();
        Assert.Equal(0x63, Receive()[0]);
    }

    [Fact]
    public void WrongProofFailsLogin()
    {
        Assert.False(LogIn("wrong"));
        ClientLink.Logout();
    }

    [Fact]
    public void ListWithBadChecksumChangesNothing()
    {
        Assert.True(LogIn("secret"));
        MainForm.clients[1] = new PlayerRecord { Name = "bob", Facet = 1, X = 700, Y = 800 };
        Send(List((2, 5, 6, "mallory")), false);
        ReadList();
        Assert.False(ClientLink.hasEntries);
        Assert.Equal(("bob", 1, 700, 800), Record(1));
        ClientLink.Logout();
    }
}
