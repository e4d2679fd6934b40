using System;
using System.Windows.Forms;
using Xunit;

public class MessageLoggerTests
{
    [Fact]
    public void SetFacetIsConsumedAndMessagesOutOfRangePassOn()
    {
        MainForm.debugLogging = false;
        MainForm.currentFacet = 0;
        MessageLogger filter = new MessageLogger();
        Message m = Message.Create(IntPtr.Zero, 1337, (IntPtr)3, IntPtr.Zero);
        Assert.True(filter.PreFilterMessage(ref m));
        Assert.Equal(3, MainForm.currentFacet);
        m = Message.Create(IntPtr.Zero, 2048, IntPtr.Zero, IntPtr.Zero);
        Assert.False(filter.PreFilterMessage(ref m));
    }
}
