using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Registers system-wide hotkeys against an invisible native window and forwards each press to the
/// handlers subscribed here.
/// </summary>
public sealed class HotKeyManager : IDisposable
{
    private int _currentID;
    private EventHandler<HotKeyEventArgs> _hotKeyPressed;
    private HotKeyManager.HotKeyWindow _window = new HotKeyWindow();

    public HotKeyManager()
    {
        this._window.AddPressedHandler(new EventHandler<HotKeyEventArgs>(this.onHotKeyPressed));
    }

    public void Register(HotKeyModifiers modifier, Keys key)
    {
        // IDs start at 1 and the counter advances before the call, even when registration then
        // fails, so Dispose can walk every ID handed out.
        this._currentID++;
        if (!RegisterHotKey(this._window.Handle, this._currentID, (uint)modifier, (uint)key))
        {
            throw new InvalidOperationException(StringDecryptor.DecodeString(-1095777538));
        }
    }

    /// <summary>
    /// Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls cannot
    /// lose a delegate.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddHotKeyHandler(EventHandler<HotKeyEventArgs> handler)
    {
        this._hotKeyPressed = (EventHandler<HotKeyEventArgs>)Delegate.Combine(this._hotKeyPressed, handler);
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveHotKeyHandler(EventHandler<HotKeyEventArgs> handler)
    {
        this._hotKeyPressed = (EventHandler<HotKeyEventArgs>)Delegate.Remove(this._hotKeyPressed, handler);
    }

    [DllImport("user32.dll")]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vlc);
    [DllImport("user32.dll")]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    public void Dispose()
    {
        // Registrations belong to the window handle, so they are released before the handle is
        // destroyed.
        for (int id = this._currentID; id > 0; id--)
        {
            UnregisterHotKey(this._window.Handle, id);
        }
        this._window.Dispose();
    }

    private void onHotKeyPressed(object sender, HotKeyEventArgs e)
    {
        // Runs on the thread that created this manager, and only while that thread pumps messages.
        _hotKeyPressed?.Invoke(this, e);
    }

    private sealed class HotKeyWindow : NativeWindow, IDisposable
    {
        private static int WM_HOTKEY = 786;
        private EventHandler<HotKeyEventArgs> _hotKeyPressed;

        public HotKeyWindow()
        {
            CreateHandle(new CreateParams());
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_HOTKEY)
            {
                // The high word of LParam holds the virtual key and the low word the modifier
                // flags; e.g. 0x00410003 gives key 0x41 and modifiers 3.
                Keys key = (Keys)(((int)((long)m.LParam) >> 16) & 65535);
                HotKeyModifiers modifier = (HotKeyModifiers)(((int)((long)m.LParam) & 65535));
                _hotKeyPressed?.Invoke(this, new HotKeyEventArgs(modifier, key));
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddPressedHandler(EventHandler<HotKeyEventArgs> handler)
        {
            this._hotKeyPressed = (EventHandler<HotKeyEventArgs>)Delegate.Combine(this._hotKeyPressed, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemovePressedHandler(EventHandler<HotKeyEventArgs> handler)
        {
            this._hotKeyPressed = (EventHandler<HotKeyEventArgs>)Delegate.Remove(this._hotKeyPressed, handler);
        }

        public void Dispose()
        {
            DestroyHandle();
        }
    }
}
