/// <summary>
/// The viewer's settings, read and written by XmlSerializer.
/// </summary>
public class Options
{
    public int PosUpdateRate;
    public int GuiUpdateRate;
    public int RCSOffset;
    public int x;
    public int y;
    public int w;
    public int h;
    /// <summary>
    /// Written from the options form's scale slider, range 0 to 3; changing it there prompts a
    /// restart and marks the cache invalid.
    /// </summary>
    public int MapScale;
    public int ShowCoors;
    public int port;
    public int LastX;
    public int LastY;
    public int LastF;
    public float Zoom;
    public bool UseEC;
    public bool UseECMaps;
    public bool Tilt;
    public bool OnTop;
    public bool BorderLess;
    public bool ShowServer;
    public bool ShowServerLines;
    public string SAInstallPath;
    public string ClassicInstallPath;
    public string UserName;
    /// <summary>
    /// Base64 SHA-1 digest of the 16 salt bytes followed by the user name and password characters,
    /// each cast to one byte.
    /// </summary>
    public string PasswordHash;
    public string Salt;
    public string Address;
    public string filters;
}
