using System;
using System.Windows.Forms;

/// <summary>
/// The modifier flags that RegisterHotKey takes and WM_HOTKEY reports.
/// </summary>
[Flags]
public enum HotKeyModifiers
{
    Alt = 1,
    Control = 2,
    Shift = 4,
    Windows = 8
}

public sealed class HotKeyEventArgs : EventArgs
{
    public readonly HotKeyModifiers Modifier;
    public readonly Keys Key;

    public HotKeyEventArgs(HotKeyModifiers modifier, Keys key)
    {
        Modifier = modifier;
        Key = key;
    }
}
