using System.Windows.Forms;
using Xunit;

public class PromptFormTests
{
    [Fact]
    public void OkTakesTypedPasswordAndCloses()
    {
        PromptForm f = new PromptForm();
        f.Show();
        Control box = f.Controls.Find("password", true)[0];
        box.Text = "hunter2";
        ((Button)f.Controls.Find("OK", true)[0]).PerformClick();
        Assert.Equal("hunter2", PromptForm.EnteredValue);
        Assert.Equal("", box.Text);
        Assert.False(f.Visible);
        PromptForm.EnteredValue = "";
    }
}
