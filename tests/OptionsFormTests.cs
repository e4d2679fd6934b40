using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Xunit;

public class OptionsFormTests
{
    /// <summary>Salt = base64 of SHA1("&lt;salt&gt;" + port + user)[0..16]; hash = SHA1(salt + user + password).</summary>
    internal static (string Salt, string Hash) SaltAndHash(string port, string user, string password)
    {
        SHA1 sha = SHA1.Create();
        byte[] salt = sha.ComputeHash(Encoding.UTF8.GetBytes("<salt>" + port + user)).Take(16).ToArray();
        byte[] hash = sha.ComputeHash(salt.Concat(Encoding.ASCII.GetBytes(user + password)).ToArray());
        return (Convert.ToBase64String(salt), Convert.ToBase64String(hash));
    }

    static DialogResult PressOk(params string[] nameText)
    {
        MainForm.settings = new Options { SAInstallPath = "", ClassicInstallPath = "", filters = "", Address = "old.host",
            port = 1, UserName = "old", Salt = "oldSalt", PasswordHash = "oldHash", GuiUpdateRate = 30, PosUpdateRate = 4 };
        using (OptionsForm f = new OptionsForm())
        {
            f.Show();
            for (int i = 0; i < nameText.Length; i += 2)
                f.Controls.Find(nameText[i], true)[0].Text = nameText[i + 1];
            ((Button)f.Controls.Find("OK", true)[0]).PerformClick();
            return f.DialogResult;
        }
    }

    [Fact]
    public void OkStoresLoginWithSaltAndPasswordHash()
    {
        PressOk("lConfAddr", "localhost", "lConfPort", "2593", "lConfUser", "alice", "lConfPwd", "secret");
        Options s = MainForm.settings;
        Assert.Equal(("localhost", 2593, "alice"), (s.Address, s.port, s.UserName));
        Assert.Equal(SaltAndHash("2593", "alice", "secret"), (s.Salt, s.PasswordHash));
    }

    [Fact]
    public void OkWithPlaceholderPasswordKeepsOldHash()
    {
        PressOk("lConfUser", "bob");
        Assert.Equal(("bob", "oldSalt", "oldHash"), (MainForm.settings.UserName, MainForm.settings.Salt, MainForm.settings.PasswordHash));
    }

    [Fact]
    public void OkWithNonNumericPortStaysOpenAndStoresNothing()
    {
        Assert.Equal(DialogResult.None, PressOk("lConfAddr", "new.host", "lConfPort", "abc"));
        Assert.Equal(("old.host", 1), (MainForm.settings.Address, MainForm.settings.port));
    }
}
