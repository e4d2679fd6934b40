using System;
using System.IO;
using System.Windows.Forms;

sealed class MessageLogger : IMessageFilter
{
    private const int WM_USER = 0x0400;
    private const int PM_MENUITEM = 1127;
    private const int PM_TOGGLEBOTTOM = 1327;
    private const int NOTICE = 1335;
    private const int PM_CLEAROLD = 1336;
    private const int PM_SETFACET = 1337;

    /// <summary>
    /// Only messages strictly between WM_USER and 2048 are examined; all others pass through
    /// untouched.
    /// </summary>
    public bool PreFilterMessage (ref Message m) {
        if (m.Msg <= WM_USER || m.Msg >= 2048)
            return false;
        #region log
        if (MainForm.debugLogging) {
            StreamWriter sw = File.AppendText(MainForm.dataFolder + StringDecryptor.DecodeString(-1095771373));
            sw.WriteLine(StringDecryptor.DecodeString(-1095771391)
                + DateTime.Now.ToShortDateString() + StringDecryptor.DecodeString(-1095771383) + DateTime.Now.ToShortTimeString() + StringDecryptor.DecodeString(-1095771343) + (m.Msg - WM_USER)
                + StringDecryptor.DecodeString(-1095771358) + m.WParam + StringDecryptor.DecodeString(-1095771305) + m.LParam);
            // For NOTICE, the low and high 16-bit halves of WParam are logged separately.
            if ((m.Msg == NOTICE))
                sw.WriteLine(StringDecryptor.DecodeString(-1095771300) + (m.WParam.ToInt32() & 0xffff) + StringDecryptor.DecodeString(-1095771318) + (m.WParam.ToInt32() >> 16) + StringDecryptor.DecodeString(-1095771278) + m.LParam.ToInt32().ToString(StringDecryptor.DecodeString(-1095771272)));
            // The file is opened and closed per message, so each entry is flushed right away.
            sw.Close();
        }
        #endregion
        switch (m.Msg) {
            case PM_MENUITEM:
                return true;
            case PM_SETFACET:
                // Stores the selected facet from WParam for MainForm to read.
                MainForm.currentFacet = (int)m.WParam;
                return true;
            case PM_TOGGLEBOTTOM:
                return true;
            case NOTICE:
                return true;
            case PM_CLEAROLD:
                return true;
            // Returning false lets unhandled custom messages continue to their window.
            default:
                return false;
        }
    }
}
