/*
 * Shows a pannable, zoomable map window that loads settings and facet definitions from XML, builds
 * or reads cached per-facet map bitmaps, and draws markers and position arrows over the view. The
 * constructor sets up state, menus and an Application.Idle handler. timer1 ticks move the view for
 * inertial panning, poll the player position through Form_update and exchange user lists through
 * ClientLink. The idle handler repaints when a tick has passed and a redraw was requested. Map
 * points become screen points by subtracting the view center (cmapx, cmapy), scaling and rotating
 * with Form_coord_transform and adding half the client size; mouse handling runs the same steps in
 * reverse.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using UOCartographer;

internal sealed partial class MainForm : Form
{
	/// <summary>
	/// Mirrors the Win32 MSG record field for field in sequential layout so PeekMessage can fill
	/// it; reordering or retyping fields breaks the marshaling.
	/// </summary>
	public struct NativeMessage
	{
		public IntPtr Handle;
		public IntPtr Message;
		public IntPtr WParam;
		public IntPtr LParam;
		public uint Time;
		public System.Drawing.Point Point;
	}

	/// <summary>
	/// Window handles and message values are passed as int, so callers cast m_server and Handle
	/// with (int).
	/// </summary>
	[DllImport("user32.dll", EntryPoint = "PostMessage")]
	static extern int PostMessage(int hWnd, int Msg, int wParam, int lParam);
	[DllImport("user32.dll", EntryPoint = "SendMessage")]
	static extern int SendMessage(int hWnd, int Msg, int wParam, int lParam);
	/// <summary>
	/// ANSI overload that lets the receiving window write text into a caller-sized StringBuilder;
	/// ConnectAttach uses it with message 13 (WM_GETTEXT) and a 510-character buffer.
	/// </summary>
	[DllImport("user32.dll", EntryPoint = "SendMessageA", CharSet = CharSet.Ansi)]
	static extern int SendMessage(int hWnd, int Msg, int wParam, StringBuilder lParam);
	[DllImport("user32.dll", EntryPoint = "FindWindow")]
	static extern IntPtr FindWindow(string sClassName, string sAppName);
	/// <summary>
	/// ConnectAttach and the idle handler pass 0 as wRemoveMsg, so the idle handler only looks at
	/// the queue and leaves any waiting message to be processed normally.
	/// </summary>
	[DllImport("User32.dll", EntryPoint = "PeekMessage", CharSet = CharSet.Auto)]
	static extern bool PeekMessage(out NativeMessage lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

	System.ComponentModel.IContainer components;
	System.Windows.Forms.Timer timer1;
	System.Windows.Forms.ContextMenuStrip contextMenu;
	System.Windows.Forms.ToolStripMenuItem menuItemZoomIn;
	System.Windows.Forms.ToolStripMenuItem menuItemZoomOut;
	System.Windows.Forms.ToolStripMenuItem XClientCoord;
	System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
	System.Windows.Forms.ToolStripMenuItem menuOptions;
	System.Windows.Forms.ToolStripMenuItem menuItemBorderLess;
	System.Windows.Forms.ToolStripMenuItem menuItemAlwaysOnTop;
	System.Windows.Forms.ToolStripMenuItem submenuHelpAbout;
	System.Windows.Forms.ToolStripMenuItem submenuFacet;
	System.Windows.Forms.ToolStripMenuItem submenuFacetItem1;
	System.Windows.Forms.ToolStripMenuItem submenuFacetItem2;
	System.Windows.Forms.ToolStripMenuItem menuCoords;
	System.Windows.Forms.ToolStripMenuItem coordsHexToolStripMenuItem;
	System.Windows.Forms.ToolStripMenuItem coordsDecimalToolStripMenuItem;
	System.Windows.Forms.ToolStripMenuItem coordsTraditionalToolStripMenuItem;
	System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
	System.Windows.Forms.ToolStripMenuItem menuItemFind;
	System.Windows.Forms.ToolStripMenuItem menuItemExit;
	System.Windows.Forms.ToolStripMenuItem rotateMapToolStripMenuItem;
	System.Windows.Forms.ToolStripMenuItem addCoordsToolStripMenuItem;
	System.Windows.Forms.ToolStripMenuItem menuItemGoTo;
	System.Windows.Forms.ToolStripMenuItem menuItemAttach;
	System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
	System.Windows.Forms.ToolStripMenuItem submenuMarkPoint;
	System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
	System.Windows.Forms.ToolStripMenuItem submenuFilter;
	System.Windows.Forms.ToolStripMenuItem submenuShowOnlyTowns;
	System.Windows.Forms.ToolStripSeparator filterSeparator;

	Thread splashthread;
	SplashForm splashform;

	/// <summary>
	/// Replaced by the deserialized object in the constructor, so any reference to the instance
	/// created first goes stale.
	/// </summary>
	internal static Options settings;
	/// <summary>
	/// The user's Personal folder plus a fixed suffix; it holds the saved settings, the generated
	/// map caches and the debug log.
	/// </summary>
	internal static string dataFolder;
	/// <summary>
	/// Older data location; the constructor moves every file in it into dataFolder and then deletes
	/// the directory.
	/// </summary>
	internal static string legacyFolder;

	/// <summary>
	/// One decoded cache bitmap per facet slot; LoadFacetMap disposes every other entry before
	/// loading, so at most one facet map stays in memory.
	/// </summary>
	internal static Bitmap[] facetMaps;
	/// <summary>
	/// Grid of 32-pixel cells that BuildMarkerIcons cuts into markerIcons; magenta pixels are made
	/// transparent when it is loaded.
	/// </summary>
	internal static Bitmap tileSheet;
	internal static Bitmap[] markerIcons;
	internal static Bitmap startupImage;
	Bitmap resourceImage1;
	Bitmap resourceImage2;
	Bitmap gfxgreyedmap;
	Bitmap arrowSheet;
	Bitmap resourceImage3;
	Bitmap resourceImage4;

	internal static Font labelFont;
	/// <summary>
	/// Set to 3 by LoadFacetMap once a cached facet bitmap and its palette table are ready.
	/// </summary>
	int mapState;
	/// <summary>
	/// Handle of the external window that supplies the player position; IntPtr.Zero means not
	/// connected, and each failed message resets it so a later ConnectAttach can try again.
	/// </summary>
	IntPtr m_server;
	/// <summary>
	/// filterItems and fShowObj are parallel arrays indexed by marker source-file index, with room
	/// for 64 files; FilterMenuItemClicked toggles both together so they stay in step.
	/// </summary>
	ToolStripMenuItem[] filterItems;
	bool[] fShowObj;
	/// <summary>
	/// View center in facet tile coordinates, kept as float so inertial panning can move by
	/// fractions; the pan code clamps it to 0..CLWidth-1 and 0..CLHeight-1 of facet cmapf.
	/// </summary>
	float cmapx, cmapy;
	int cmapf;
	/// <summary>
	/// Set by anything that changes what is shown; the idle handler clears it when it repaints.
	/// </summary>
	bool immediateRefresh;
	/// <summary>
	/// finalT collects timer milliseconds and each tick takes at most one 100 ms step from it,
	/// counting that step in intervalCount; the idle handler compares finalT with tdif to see
	/// whether a tick has passed.
	/// </summary>
	long intervalCount;
	long finalT;
	/// <summary>
	/// Map coordinates under the cursor, set by MouseMove; 9999 means the cursor has not been over
	/// the map yet.
	/// </summary>
	int hoverX;
	int hoverY;
	bool showpos;
	/// <summary>
	/// Write position in the 16-slot drag ring buffer (fmouseX, fmouseY, fmousetime); every index
	/// is wrapped with &amp; 15, so (fmouseindex - 1) &amp; 15 is the newest sample.
	/// </summary>
	int fmouseindex;
	/// <summary>
	/// Pan velocity in map units per tick, set on mouse release and reduced by 5 percent on each
	/// timer tick.
	/// </summary>
	float vecx, vecy;
	bool hoverMarker;
	bool attach;
	/// <summary>
	/// Set in the constructor so code holding no reference to the form can reach the running
	/// window.
	/// </summary>
	internal static MainForm Instance;
	bool cacheWarningShown;
	int pollCount;
	/// <summary>
	/// borderWidth and ExtraHeight are measured in MainFormLoad while the sizable border is still
	/// on; ExtraHeight is the height above the client area and is used to shift settings.y when the
	/// border is toggled.
	/// </summary>
	int borderWidth;
	int ExtraHeight;
	bool isBorderLess;

	/// <summary>
	/// Maps the 256 palette indexes of the loaded facet cache to 0xFFRRGGBB values.
	/// </summary>
	uint[] m_PalToARGB = new uint[256];
	SolidBrush attWhiteBrush = new SolidBrush(Color.FromArgb(255, 128, 255, 255));
	System.Windows.Forms.ToolStripMenuItem[] menuFacets = new System.Windows.Forms.ToolStripMenuItem[10];
	/// <summary>
	/// Last finalT seen by the idle handler; the large start value makes the first idle pass count
	/// as a new tick.
	/// </summary>
	long tdif = 9999999;
	DateTime update = DateTime.Now;
	/// <summary>
	/// Ring buffer of drag samples that MouseMove writes and MainFormMouseUp reads back to compute
	/// a fling velocity.
	/// </summary>
	int[] fmouseX = new int[16];
	int[] fmouseY = new int[16];
	DateTime[] fmousetime = new DateTime[16];
	/// <summary>
	/// markX, markY, markF and markIndex are -1 while no point is marked; SubmenuMarkPointClick
	/// tests markX alone to tell the two states apart.
	/// </summary>
	int markX = -1;
	int markY = -1;
	int markF = -1;
	int markIndex = -1;
	/// <summary>
	/// Index into markers.objects of the marker under the cursor, or -1; set by DrawMarkers and
	/// read by BtnAddPointClick.
	/// </summary>
	int hoverMarkerIndex = -1;

	/// <summary>
	/// The order of steps matters: settings must be loaded before the facet menu and LoadGFX, which
	/// read LastF, MapScale and the install paths, and markers must be loaded before the filter
	/// menu is built from sourceFileCount.
	/// </summary>
	internal MainForm()
	{
		InitializeComponent();
		settings = new Options();
		// These rates only last until the XML load below replaces settings; ResetSettings writes
		// the same values when that load fails.
		settings.PosUpdateRate = 4;
		settings.GuiUpdateRate = 30;

		Application.DoEvents();

		Instance = this;

		// Every facet slot starts with ID -1, and every loop over facets skips slots whose ID is
		// still -1 after the facet XML is loaded.
		for (int i = 0; i < 10; i++) {
			facets[i].ID = facets[i].CLID = facets[i].ECID = -1;
			facets[i].CLName = facets[i].ECDDSName = facets[i].Name = StringDecryptor.DecodeString(-1095774441);
		}

		for (int i = 0; i < 40; i++) {
			clients[i].X = clients[i].Y = clients[i].Facet = clients[i].Z = 0;
			clients[i].Name = StringDecryptor.DecodeString(-1095774439);
		}

		Application.DoEvents();

		dataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
		legacyFolder = dataFolder;
		dataFolder += StringDecryptor.DecodeString(-1095774455);
		legacyFolder += StringDecryptor.DecodeString(-1095774429);

		if (!Directory.Exists(dataFolder))
		{
			Directory.CreateDirectory(dataFolder);
		}
		// Each legacy file is copied to dataFolder and then deleted, and the emptied directory is
		// removed.
		if (Directory.Exists(legacyFolder)) {
			string s_from = string.Empty;
			string s_to = string.Empty;
			DirectoryInfo di = new DirectoryInfo(legacyFolder);
			FileInfo[] filelist = di.GetFiles();
			foreach (FileInfo f in filelist) {
				s_from = legacyFolder + StringDecryptor.DecodeString(-1095774372) + f.Name;
				s_to = dataFolder + StringDecryptor.DecodeString(-1095774372) + f.Name;
				File.Copy(s_from, s_to);
				File.Delete(s_from);
			}
			Directory.Delete(legacyFolder);
		}
		try
		{
			string opath;
			// The settings saved in dataFolder are preferred, with a second path used when none
			// exist; a missing or malformed file lands in the catch, which rebuilds every setting
			// with ResetSettings.
			if (File.Exists(dataFolder + StringDecryptor.DecodeString(-1095774396))) {
				opath = dataFolder + StringDecryptor.DecodeString(-1095774396);
			} else {
				opath = StringDecryptor.DecodeString(-1095774351);
			}
			XmlSerializer deserializer = new XmlSerializer(settings.GetType());
			using (TextReader textReader = new StreamReader(opath))
				settings = (Options)(deserializer.Deserialize(textReader));
		}
		catch
		{
			if (splashform != null) {
				Control.CheckForIllegalCrossThreadCalls = false;
				SplashForm.CloseSplash();
				Thread.Sleep(200);
				splashform.Dispose();
				splashform = null;
				splashthread = null;
			}
			Application.DoEvents();
			ResetSettings();
		}

		// A negative saved window position is clamped to 0 on each axis before Setwin applies it.
		if (settings.x < 0) settings.x = 0;
		if (settings.y < 0) settings.y = 0;

		try
		{
			// The facet list is required: if it cannot be read, a message is shown and the form
			// closes, and the rest of the constructor does not run.
			XmlSerializer deserializer = new XmlSerializer(facets.GetType());
			using (TextReader textReader = new StreamReader(StringDecryptor.DecodeString(-1095774353)))
				facets = (Facet[])(deserializer.Deserialize(textReader));
		}
		catch
		{
			if (splashform != null) {
				Control.CheckForIllegalCrossThreadCalls = false;
				SplashForm.CloseSplash();
				Thread.Sleep(200);
				splashform.Dispose();
				splashform = null;
				splashthread = null;
			}
			Application.DoEvents();
			MessageBox.Show(StringDecryptor.DecodeString(-1095774306), StringDecryptor.DecodeString(-1095774234));
			this.Close();
			return;
		}

		// The splash form runs its own modal loop on a separate thread; the 400 ms pause gives
		// that thread time to create the form before loading goes on.
		splashthread = new Thread(new ThreadStart(ShowSplash));
		splashthread.Name = StringDecryptor.DecodeString(-1095771235);
		splashthread.Start();
		Thread.Sleep(400);
		Application.DoEvents();

		m_server = IntPtr.Zero;
		debugLogging = false;
		// A matching command-line argument turns on debugLogging, which makes ConnectAttach and
		// MainFormFormClosing append lines to a log file in dataFolder.
		foreach (string s in Environment.GetCommandLineArgs())
			if (s == StringDecryptor.DecodeString(-1095774701))
				debugLogging = true;

		// The view reopens where it was when the window last closed; currentFacet, which
		// Form_update reports in classic mode, starts at the same facet.
		cmapx = settings.LastX;
		cmapy = settings.LastY;
		cmapf = settings.LastF;
		currentFacet = cmapf;
		immediateRefresh = true;
		activeClientIndex = 0;

		// An empty saved user name is replaced with a default name for the local player in slot
		// activeClientIndex.
		clients[activeClientIndex].Name = settings.UserName;
		if (clients[activeClientIndex].Name.Length < 1)
			clients[activeClientIndex].Name = StringDecryptor.DecodeString(-1095774716);

		Application.DoEvents();

		// The two placeholder items from InitializeComponent are removed and one item is added per
		// valid facet; menuFacets keeps each item at its facet's slot index, so the click handler
		// and FacetSelect can match items by slot, and slots with ID -1 leave a null entry that
		// those loops skip.
		submenuFacet.DropDownItems.Clear();
		for (int i = 0; i < 10; i++) {
			if (facets[i].ID == -1) continue;
			System.Windows.Forms.ToolStripMenuItem item = (System.Windows.Forms.ToolStripMenuItem)submenuFacet.DropDownItems.Add(facets[i].Name);
			item.Checked = false;
			if (i == cmapf)
				item.Checked = true;
			item.Click += new EventHandler((object h, EventArgs e) => {
				System.Windows.Forms.ToolStripMenuItem clicked = (System.Windows.Forms.ToolStripMenuItem)h;
				for (int j = 0; j < 10; j++) {
					if (facets[j].ID == -1) continue;
					menuFacets[j].Checked = false;
					if (menuFacets[j] == clicked) {
						menuFacets[j].Checked = true;
						cmapf = j;
						// When the view center lies outside the newly chosen facet, it moves to
						// that facet's middle; for example, with cmapx 6000 and a CLWidth of 2304,
						// cmapx becomes 1152.
						if (cmapx >= facets[j].CLWidth)
							cmapx = facets[j].CLWidth / 2;
						if (cmapy >= facets[j].CLHeight)
							cmapy = facets[j].CLHeight / 2;
						immediateRefresh = true;
					}
				}
			});
			menuFacets[i] = item;
		}
		Application.DoEvents();
		// GuiUpdateRate must be nonzero; the default of 30 gives 1000 / 30 = 33 ms per tick,
		// replacing the 25 ms set in InitializeComponent.
		timer1.Interval = 1000 / settings.GuiUpdateRate;
		// LoadGFX builds any missing map caches first, which can show a message and a progress
		// dialog before the window appears.
		LoadGFX();

		Application.DoEvents();
		markers.Reset();

		Application.DoEvents();
		markers.LoadData();

		Application.DoEvents();
		// Room for 64 marker source files; AddFileMenuItem indexes both arrays directly, so
		// sourceFileCount must not exceed 64.
		filterItems = new System.Windows.Forms.ToolStripMenuItem[64];
		fShowObj = new bool[64];

		for (int i = 0; i < markers.sourceFileCount; i++)
			AddFileMenuItem(i, Path.GetFileNameWithoutExtension(markers.sourceFiles[i]));

		Application.DoEvents();

		// 9999 keeps the hover point away from every marker until the mouse first moves over the
		// map.
		hoverX = 9999;
		hoverY = 9999;
		markX = markY = markF = markIndex = -1;
		submenuMarkPoint.Text = StringDecryptor.DecodeString(-1095775898);

		// Starts timer1; in classic mode it also tries to find and register with the position
		// source window.
		ConnectAttach();
		// Runs each time the message queue empties. A pending message ends the pass at once, so
		// input is handled before any redraw. Otherwise the connection is retried when the timer
		// is off, or in classic mode whenever a tick has passed since the last pass. The form
		// repaints at most once per tick, and only when a redraw was requested or the cursor is
		// over the map.
		Application.Idle += new EventHandler(delegate(object sender, EventArgs e)
		{
			NativeMessage msg;
			if (PeekMessage(out msg, IntPtr.Zero, 0, 0, 0))
			{
				return;
			}
			if (!timer1.Enabled)
			{
				ConnectAttach();
			}
			else if (!settings.UseEC)
			{
				if (finalT != tdif)
					ConnectAttach();
			}
			if (finalT == tdif)
				return;
			tdif = finalT;
			// While showpos is true (the cursor is over the window), every tick repaints, so the
			// hover readout keeps up with the mouse.
			if (!immediateRefresh && !showpos)
				return;
			immediateRefresh = false;
			Refresh();
		});

		// Zooming in goes 0.125, 0.25, 0.5, 0.75, 1, 1.5, 2, 4, 6, 8: steps of 0.25 below 1, 0.5
		// between 1 and 2, and 2 above that, capped at 8; MenuItemZoomInClick uses the same steps.
		MouseWheel += new MouseEventHandler(delegate(object o, System.Windows.Forms.MouseEventArgs m) {
			if (m.Delta > 0) {
				if (settings.Zoom < 0.25f) settings.Zoom = 0.25f;
				else if (settings.Zoom < 1.00f) settings.Zoom += 0.25f;
				else if (settings.Zoom < 2.00f) settings.Zoom += 0.50f;
				else settings.Zoom += 2;
				if (settings.Zoom > 8f) settings.Zoom = 8f;
				update = DateTime.Now;
				immediateRefresh = true;
			}
			else if (m.Delta < 0) {
				// Zooming out reverses the zoom-in steps because of the <= tests: 2 becomes 1.5
				// and 1 becomes 0.75, 0.25 drops to 0.125, and anything below 0.125 is clamped
				// back to 0.125.
				if (settings.Zoom == 0.25f) settings.Zoom = 0.125f;
				else if (settings.Zoom <= 1.00f) settings.Zoom -= 0.25f;
				else if (settings.Zoom <= 2.00f) settings.Zoom -= 0.50f;
				else settings.Zoom -= 2;
				if (settings.Zoom < 0.125f) settings.Zoom = 0.125f;
				update = DateTime.Now;
				immediateRefresh = true;
			}
		});
	}

	/// <summary>
	/// Checked after the options dialog closes; when set, the cached maps are deleted and the
	/// window closes so they are rebuilt on the next start.
	/// </summary>
	internal static bool cacheInvalid = false;
	internal static bool debugLogging = false;
	internal static SolidBrush shadowBrush = new SolidBrush(Color.Black);
	internal static SolidBrush labelBrush = new SolidBrush(Color.FromArgb(255, 255, 255, 128));
	internal static int currentFacet = 0;
	/// <summary>
	/// Ten facet slots filled from the XML; a slot with ID -1 is unused.
	/// </summary>
	internal static Facet[] facets = new Facet[10];
	/// <summary>
	/// Slot activeClientIndex (0) is the local player; slots 1 to 39 are cleared whenever the
	/// ClientLink session ends.
	/// </summary>
	internal static PlayerRecord[] clients = new PlayerRecord[40];
	internal static int activeClientIndex = 0;
	internal static MarkerStore markers = new MarkerStore();

	protected override void Dispose(bool disposing)
	{
		if (disposing)
			if (components != null)
				components.Dispose();
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the context menu and wires up the form events. A double-click toggles the borderless
	/// setting and reapplies it. When MouseMove sees the left button down, it pans the view by the
	/// screen distance from the newest ring sample, rotated back and divided by Zoom, clamps the
	/// center and records the sample. Without a button it turns the cursor into map coordinates for
	/// hover: for example, at Zoom 2 a cursor 40 pixels right of center with cmapx 1000 gives
	/// hoverX 1020 when tilt is off.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
		this.timer1 = new System.Windows.Forms.Timer(this.components);
		this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
		this.menuItemBorderLess = new System.Windows.Forms.ToolStripMenuItem();
		this.menuItemAlwaysOnTop = new System.Windows.Forms.ToolStripMenuItem();
		this.rotateMapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
		this.menuCoords = new System.Windows.Forms.ToolStripMenuItem();
		this.coordsHexToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.coordsDecimalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.coordsTraditionalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.menuItemZoomIn = new System.Windows.Forms.ToolStripMenuItem();
		this.menuItemZoomOut = new System.Windows.Forms.ToolStripMenuItem();
		this.menuItemGoTo = new System.Windows.Forms.ToolStripMenuItem();
		this.submenuFacet = new System.Windows.Forms.ToolStripMenuItem();
		this.submenuFacetItem1 = new System.Windows.Forms.ToolStripMenuItem();
		this.submenuFacetItem2 = new System.Windows.Forms.ToolStripMenuItem();
		this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
		this.addCoordsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.submenuFilter = new System.Windows.Forms.ToolStripMenuItem();
		this.submenuShowOnlyTowns = new System.Windows.Forms.ToolStripMenuItem();
		this.filterSeparator = new System.Windows.Forms.ToolStripSeparator();
		this.menuItemFind = new System.Windows.Forms.ToolStripMenuItem();
		this.submenuMarkPoint = new System.Windows.Forms.ToolStripMenuItem();
		this.XClientCoord = new System.Windows.Forms.ToolStripMenuItem();
		this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
		this.menuItemAttach = new System.Windows.Forms.ToolStripMenuItem();
		this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
		this.menuOptions = new System.Windows.Forms.ToolStripMenuItem();
		this.submenuHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
		this.menuItemExit = new System.Windows.Forms.ToolStripMenuItem();
		this.contextMenu.SuspendLayout();
		this.SuspendLayout();
		// 
		// timer1
		// 
		this.timer1.Interval = 25;
		this.timer1.Tick += new System.EventHandler(this.Timer1Tick);
		// 
		// contextMenu
		// 
		this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.menuItemBorderLess,
			this.menuItemAlwaysOnTop,
			this.rotateMapToolStripMenuItem,
			this.toolStripSeparator2,
			this.menuCoords,
			this.menuItemZoomIn,
			this.menuItemZoomOut,
			this.menuItemGoTo,
			this.submenuFacet,
			this.toolStripSeparator3,
			this.addCoordsToolStripMenuItem,
			this.submenuFilter,
			this.menuItemFind,
			this.submenuMarkPoint,
			this.XClientCoord,
			this.toolStripSeparator4,
			this.menuItemAttach,
			this.toolStripSeparator1,
			this.menuOptions,
			this.submenuHelpAbout,
			this.menuItemExit});
		this.contextMenu.Name = StringDecryptor.DecodeString(-1095772685);
		this.contextMenu.Size = new System.Drawing.Size(206, 424);
		// 
		// menuItemBorderLess
		// 
		this.menuItemBorderLess.Name = StringDecryptor.DecodeString(-1095772693);
		this.menuItemBorderLess.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.B)));
		this.menuItemBorderLess.Size = new System.Drawing.Size(205, 22);
		this.menuItemBorderLess.Text = StringDecryptor.DecodeString(-1095773175);
		this.menuItemBorderLess.Click += new System.EventHandler(this.MenuItemBorderLessClick);
		// 
		// menuItemAlwaysOnTop
		// 
		this.menuItemAlwaysOnTop.Name = StringDecryptor.DecodeString(-1095773128);
		this.menuItemAlwaysOnTop.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.T)));
		this.menuItemAlwaysOnTop.Size = new System.Drawing.Size(205, 22);
		this.menuItemAlwaysOnTop.Text = StringDecryptor.DecodeString(-1095774202);
		this.menuItemAlwaysOnTop.Click += new System.EventHandler(this.MenuItemAlwaysOnTopClick);
		// 
		// rotateMapToolStripMenuItem
		// 
		this.rotateMapToolStripMenuItem.Name = StringDecryptor.DecodeString(-1095773115);
		this.rotateMapToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
		this.rotateMapToolStripMenuItem.Text = StringDecryptor.DecodeString(-1095774096);
		this.rotateMapToolStripMenuItem.Click += new System.EventHandler(this.RotateMapToolStripMenuItemClick);
		// 
		// toolStripSeparator2
		// 
		this.toolStripSeparator2.Name = StringDecryptor.DecodeString(-1095773082);
		this.toolStripSeparator2.Size = new System.Drawing.Size(202, 6);
		// 
		// menuCoords
		// 
		this.menuCoords.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.coordsHexToolStripMenuItem,
			this.coordsDecimalToolStripMenuItem,
			this.coordsTraditionalToolStripMenuItem});
		this.menuCoords.Name = StringDecryptor.DecodeString(-1095773028);
		this.menuCoords.Size = new System.Drawing.Size(205, 22);
		this.menuCoords.Text = StringDecryptor.DecodeString(-1095773019);
		// 
		// coordsHexToolStripMenuItem
		// 
		this.coordsHexToolStripMenuItem.Name = StringDecryptor.DecodeString(-1095772962);
		this.coordsHexToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
		this.coordsHexToolStripMenuItem.Text = StringDecryptor.DecodeString(-1095772929);
		this.coordsHexToolStripMenuItem.Click += new System.EventHandler(this.CoordsHexToolStripMenuItemClick);
		// 
		// coordsDecimalToolStripMenuItem
		// 
		this.coordsDecimalToolStripMenuItem.Name = StringDecryptor.DecodeString(-1095772947);
		this.coordsDecimalToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
		this.coordsDecimalToolStripMenuItem.Text = StringDecryptor.DecodeString(-1095775485);
		this.coordsDecimalToolStripMenuItem.Click += new System.EventHandler(this.CoordsDecimalToolStripMenuItemClick);
		// 
		// coordsTraditionalToolStripMenuItem
		// 
		this.coordsTraditionalToolStripMenuItem.Name = StringDecryptor.DecodeString(-1095775479);
		this.coordsTraditionalToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
		this.coordsTraditionalToolStripMenuItem.Text = StringDecryptor.DecodeString(-1095775443);
		this.coordsTraditionalToolStripMenuItem.Click += new System.EventHandler(this.CoordsTraditionalToolStripMenuItemClick);
		// 
		// menuItemZoomIn
		// 
		this.menuItemZoomIn.Name = StringDecryptor.DecodeString(-1095775406);
		this.menuItemZoomIn.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.I)));
		this.menuItemZoomIn.Size = new System.Drawing.Size(205, 22);
		this.menuItemZoomIn.Text = StringDecryptor.DecodeString(-1095775372);
		this.menuItemZoomIn.Click += new System.EventHandler(this.MenuItemZoomInClick);
		// 
		// menuItemZoomOut
		// 
		this.menuItemZoomOut.Name = StringDecryptor.DecodeString(-1095775386);
		this.menuItemZoomOut.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
		this.menuItemZoomOut.Size = new System.Drawing.Size(205, 22);
		this.menuItemZoomOut.Text = StringDecryptor.DecodeString(-1095775353);
		this.menuItemZoomOut.Click += new System.EventHandler(this.MenuItemZoomOutClick);
		// 
		// menuItemGoTo
		// 
		this.menuItemGoTo.Name = StringDecryptor.DecodeString(-1095775352);
		this.menuItemGoTo.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
		this.menuItemGoTo.Size = new System.Drawing.Size(205, 22);
		this.menuItemGoTo.Text = StringDecryptor.DecodeString(-1095775317);
		this.menuItemGoTo.Click += new System.EventHandler(this.MenuItemGoToClick);
		// 
		// submenuFacet
		// 
		this.submenuFacet.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.submenuFacetItem1,
			this.submenuFacetItem2});
		this.submenuFacet.Name = StringDecryptor.DecodeString(-1095775268);
		this.submenuFacet.Size = new System.Drawing.Size(205, 22);
		this.submenuFacet.Text = StringDecryptor.DecodeString(-1095775233);
		// 
		// submenuFacetItem1
		// 
		this.submenuFacetItem1.Name = StringDecryptor.DecodeString(-1095775261);
		this.submenuFacetItem1.Size = new System.Drawing.Size(109, 22);
		this.submenuFacetItem1.Text = StringDecryptor.DecodeString(-1095775737);
		// 
		// submenuFacetItem2
		// 
		this.submenuFacetItem2.Name = StringDecryptor.DecodeString(-1095775732);
		this.submenuFacetItem2.Size = new System.Drawing.Size(109, 22);
		this.submenuFacetItem2.Text = StringDecryptor.DecodeString(-1095775712);
		// 
		// toolStripSeparator3
		// 
		this.toolStripSeparator3.Name = StringDecryptor.DecodeString(-1095775659);
		this.toolStripSeparator3.Size = new System.Drawing.Size(202, 6);
		// 
		// addCoordsToolStripMenuItem
		// 
		this.addCoordsToolStripMenuItem.Name = StringDecryptor.DecodeString(-1095775669);
		this.addCoordsToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
		this.addCoordsToolStripMenuItem.Text = StringDecryptor.DecodeString(-1095775647);
		this.addCoordsToolStripMenuItem.Click += new System.EventHandler(this.BtnAddPointClick);
		// 
		// submenuFilter
		// 
		this.submenuFilter.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.submenuShowOnlyTowns,
			this.filterSeparator});
		this.submenuFilter.Name = StringDecryptor.DecodeString(-1095775587);
		this.submenuFilter.Size = new System.Drawing.Size(205, 22);
		this.submenuFilter.Text = StringDecryptor.DecodeString(-1095775560);
		// 
		// submenuShowOnlyTowns
		// 
		this.submenuShowOnlyTowns.Name = StringDecryptor.DecodeString(-1095775533);
		this.submenuShowOnlyTowns.Size = new System.Drawing.Size(179, 22);
		this.submenuShowOnlyTowns.Text = StringDecryptor.DecodeString(-1095775494);
		this.submenuShowOnlyTowns.Click += new System.EventHandler(this.SubmenuShowOnlyTownsClick);
		// 
		// filterSeparator
		// 
		this.filterSeparator.Name = StringDecryptor.DecodeString(-1095775984);
		this.filterSeparator.Size = new System.Drawing.Size(176, 6);
		// 
		// menuItemFind
		// 
		this.menuItemFind.Name = StringDecryptor.DecodeString(-1095775946);
		this.menuItemFind.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
		this.menuItemFind.Size = new System.Drawing.Size(205, 22);
		this.menuItemFind.Text = StringDecryptor.DecodeString(-1095775958);
		this.menuItemFind.Click += new System.EventHandler(this.MenuItemFindClick);
		// 
		// submenuMarkPoint
		// 
		this.submenuMarkPoint.Name = StringDecryptor.DecodeString(-1095775908);
		this.submenuMarkPoint.Size = new System.Drawing.Size(205, 22);
		this.submenuMarkPoint.Text = StringDecryptor.DecodeString(-1095775898);
		this.submenuMarkPoint.Click += new System.EventHandler(this.SubmenuMarkPointClick);
		// 
		// XClientCoord
		// 
		this.XClientCoord.Name = StringDecryptor.DecodeString(-1095775856);
		this.XClientCoord.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
		this.XClientCoord.Size = new System.Drawing.Size(205, 22);
		this.XClientCoord.Text = StringDecryptor.DecodeString(-1095775814);
		this.XClientCoord.Click += new System.EventHandler(this.XClientCoordClick);
		// 
		// toolStripSeparator4
		// 
		this.toolStripSeparator4.Name = StringDecryptor.DecodeString(-1095775789);
		this.toolStripSeparator4.Size = new System.Drawing.Size(202, 6);
		// 
		// menuItemAttach
		// 
		this.menuItemAttach.Name = StringDecryptor.DecodeString(-1095775799);
		this.menuItemAttach.Size = new System.Drawing.Size(205, 22);
		this.menuItemAttach.Text = StringDecryptor.DecodeString(-1095775766);
		this.menuItemAttach.Click += new System.EventHandler(this.MenuItemAttachClick);
		// 
		// toolStripSeparator1
		// 
		this.toolStripSeparator1.Name = StringDecryptor.DecodeString(-1095776228);
		this.toolStripSeparator1.Size = new System.Drawing.Size(202, 6);
		// 
		// menuOptions
		// 
		this.menuOptions.Name = StringDecryptor.DecodeString(-1095776206);
		this.menuOptions.Size = new System.Drawing.Size(205, 22);
		this.menuOptions.Text = StringDecryptor.DecodeString(-1095776173);
		this.menuOptions.Click += new System.EventHandler(this.MenuOptionsClick);
		// 
		// submenuHelpAbout
		// 
		this.submenuHelpAbout.Name = StringDecryptor.DecodeString(-1095776191);
		this.submenuHelpAbout.Size = new System.Drawing.Size(205, 22);
		this.submenuHelpAbout.Text = StringDecryptor.DecodeString(-1095776156);
		this.submenuHelpAbout.Click += new System.EventHandler(this.SubmenuHelpAboutClick);
		// 
		// menuItemExit
		// 
		this.menuItemExit.Name = StringDecryptor.DecodeString(-1095776107);
		this.menuItemExit.Size = new System.Drawing.Size(205, 22);
		this.menuItemExit.Text = StringDecryptor.DecodeString(-1095776119);
		this.menuItemExit.Click += new System.EventHandler(this.MenuItemExitClick);
		// 
		// MainForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(312, 291);
		this.ContextMenuStrip = this.contextMenu;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject(StringDecryptor.DecodeString(-1095772067))));
		this.MaximumSize = new System.Drawing.Size(780, 640);
		this.MinimumSize = new System.Drawing.Size(80, 80);
		this.Name = StringDecryptor.DecodeString(-1095776067);
		this.Padding = new System.Windows.Forms.Padding(3);
		this.Text = StringDecryptor.DecodeString(-1095772603);
		this.Load += new System.EventHandler(this.MainFormLoad);
		this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MainFormMouseUp);
		this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(delegate(object h, MouseEventArgs e) { settings.BorderLess = !settings.BorderLess; Setwin(); });
		this.ClientSizeChanged += new System.EventHandler(this.MainFormResize);
		this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainFormPaint);
		this.SizeChanged += new System.EventHandler(this.MainFormResize);
		this.Shown += new System.EventHandler(MainFormResize);
		this.MouseEnter += new System.EventHandler(delegate(object h, EventArgs e) { immediateRefresh = true; });
		this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainFormFormClosed);
		this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainFormMouseDown);
		this.MouseLeave += new System.EventHandler(this.MainFormMouseLeave);
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFormFormClosing);
		this.MouseMove += new System.Windows.Forms.MouseEventHandler(delegate(object h, MouseEventArgs e) {
			int mouseX = e.X;
			int mouseY = e.Y;
			if (e.Button == MouseButtons.Left)
			{
				int dragX = fmouseX[(fmouseindex - 1) & 15] - mouseX;
				int dragY = fmouseY[(fmouseindex - 1) & 15] - mouseY;
				Form_coord_transform(ref dragX, ref dragY, 1f, -1);
				cmapx += dragX / settings.Zoom;
				cmapy += dragY / settings.Zoom;
				immediateRefresh = true;
				if (cmapx < 0f) cmapx = 0f;
				if (cmapy < 0f) cmapy = 0f;
				if (cmapx >= facets[cmapf].CLWidth) cmapx = facets[cmapf].CLWidth - 1;
				if (cmapy >= facets[cmapf].CLHeight) cmapy = facets[cmapf].CLHeight - 1;
				fmouseX[fmouseindex] = mouseX;
				fmouseY[fmouseindex] = mouseY;
				fmousetime[fmouseindex] = DateTime.Now;
				fmouseindex++;
				fmouseindex &= 15;
				return;
			}
			mouseX -= ClientSize.Width / 2;
			mouseY -= ClientSize.Height / 2;
			float z = settings.Zoom;
			Form_coord_transform(ref mouseX, ref mouseY, 1 / z, -1);
			mouseX += (int)cmapx;
			mouseY += (int)cmapy;
			hoverX = mouseX;
			hoverY = mouseY;
			showpos = true;
		});
		this.ResizeEnd += new System.EventHandler(this.MainFormResize);
		this.contextMenu.ResumeLayout(false);
		this.ResumeLayout(false);
	}

	void Timer1Tick(object sender, EventArgs e)
	{
		// Inertia: a velocity of 10 becomes 9.5, then 9.025, and so on, and is set to zero once it
		// falls below 0.001, which takes about 180 ticks.
		if (vecx != 0 || vecy != 0) {
			cmapx += vecx;
			cmapy += vecy;
			if (cmapx < 0f) cmapx = 0f;
			if (cmapy < 0f) cmapy = 0f;
			if (cmapx >= facets[cmapf].CLWidth) cmapx = facets[cmapf].CLWidth - 1;
			if (cmapy >= facets[cmapf].CLHeight) cmapy = facets[cmapf].CLHeight - 1;
			immediateRefresh = true;
			vecx *= 0.95f;
			vecy *= 0.95f;
			if (Math.Abs(vecx) < 0.001f) vecx = 0;
			if (Math.Abs(vecy) < 0.001f) vecy = 0;
		}

		// Only one 100 ms step is taken per tick, so at a 33 ms interval a step happens on every
		// third or fourth tick.
		finalT += timer1.Interval;
		if (attach) {
			// The request passes -1 for the position and facet; when its result no longer matches
			// attach, the session is treated as lost, the remote players in slots 1 to 39 are
			// cleared and the local player in slot 0 is kept.
			if (ClientLink.RequestUserList(-1, -1, -1, string.Empty, 40) != attach) {
				ClientLink.Logout();
				for (int i = 1; i < 40; i++) {
					clients[i].Facet = clients[i].X = clients[i].Y = 0;
					clients[i].Name = string.Empty;
				}
				attach = false;
				immediateRefresh = true;
			}
			// New data from the link requests a redraw.
			if (ClientLink.hasEntries) immediateRefresh = true;
		}

		if (finalT >= 100) {
			// The saved always-on-top state is applied once, about 200 ms after the timer starts.
			if (intervalCount == 2) {
				if (settings.OnTop) {
					TopMost = true;
					menuItemAlwaysOnTop.Checked = true;
				} else {
					TopMost = false;
					menuItemAlwaysOnTop.Checked = false;
				}
			}
			intervalCount++;
			finalT -= 100;

			// Every eighth step, about every 800 ms, forces a redraw even when nothing changed.
			if (intervalCount % 8 == 0) {
				immediateRefresh = true;
			}
			// PosUpdateRate must be nonzero; the default of 4 polls the player position every 400
			// ms.
			if (intervalCount % settings.PosUpdateRate == 0) {
				Form_update();
			}
			// The local position is sent on every second step, and only while attached, because &&
			// stops before the request when attach is false; a mismatched result ends the session
			// the same way as above.
			if (attach && (intervalCount & 1) == 0 && ClientLink.RequestUserList(clients[activeClientIndex].X, clients[activeClientIndex].Y, clients[activeClientIndex].Facet, clients[activeClientIndex].Name, 40) != attach) {
				ClientLink.Logout();
				for (int i = 1; i < 40; i++) {
					clients[i].Facet = clients[i].X = clients[i].Y = 0;
					clients[i].Name = string.Empty;
				}
				attach = false;
				immediateRefresh = true;
			}
		}
	}

	/// <summary>
	/// Runs on the splash thread; ShowDialog blocks that thread until SplashForm.CloseSplash ends
	/// the dialog.
	/// </summary>
	void ShowSplash()
	{
		splashform = new SplashForm();
		splashform.ShowDialog();
	}

	/// <summary>
	/// Each source-file item starts checked and visible, and is unchecked when settings.filters
	/// holds the name wrapped in the same prefix and suffix that MainFormFormClosing and
	/// MenuOptionsClick write, so hidden files stay hidden across restarts.
	/// </summary>
	internal void AddFileMenuItem(int index, string name)
	{
		System.Windows.Forms.ToolStripMenuItem item = (System.Windows.Forms.ToolStripMenuItem)submenuFilter.DropDownItems.Add(name);
		item.Checked = true;
		fShowObj[index] = true;
		if (settings.filters != null && settings.filters.Contains(StringDecryptor.DecodeString(-1095772324) + name + StringDecryptor.DecodeString(-1095771383))) {
			item.Checked = false;
			fShowObj[index] = false;
		}
		item.Click += new EventHandler(FilterMenuItemClicked);
		filterItems[index] = item;
	}

	/// <summary>
	/// facetMaps must exist before GenerateMapCaches, which clears every entry. The style flags
	/// make the form paint everything itself with no background erase and with double buffering.
	/// gfxgreyedmap stays null until the first resize allocates it.
	/// </summary>
	void LoadGFX() {
		facetMaps = new Bitmap[10];
		GenerateMapCaches();
		startupImage = (Bitmap)Image.FromStream(GetType().Assembly.GetManifestResourceStream(StringDecryptor.DecodeString(-1095774710)));
		resourceImage1 = (Bitmap)Image.FromStream(GetType().Assembly.GetManifestResourceStream(StringDecryptor.DecodeString(-1095774678)));
		resourceImage2 = (Bitmap)Image.FromStream(GetType().Assembly.GetManifestResourceStream(StringDecryptor.DecodeString(-1095774643)));
		arrowSheet = (Bitmap)Image.FromStream(GetType().Assembly.GetManifestResourceStream(StringDecryptor.DecodeString(-1095774610)));
		resourceImage3 = (Bitmap)Image.FromStream(GetType().Assembly.GetManifestResourceStream(StringDecryptor.DecodeString(-1095774577)));
		resourceImage4 = (Bitmap)Image.FromStream(GetType().Assembly.GetManifestResourceStream(StringDecryptor.DecodeString(-1095774559)));
		tileSheet = (Bitmap)Image.FromFile(StringDecryptor.DecodeString(-1095774513));
		tileSheet.MakeTransparent(Color.FromArgb(255, 0, 255));
		gfxgreyedmap = null;
		labelFont = new Font(StringDecryptor.DecodeString(-1095774465), 9, FontStyle.Regular);
		SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		BackgroundImageLayout = ImageLayout.None;
	}

	/// <summary>
	/// Cuts count icons of 31 by 31 pixels from the 32-pixel grid of tileSheet, left to right and
	/// then row by row; with a 256-pixel-wide sheet, icon 8 comes from (0, 32) and icon 9 from (32,
	/// 32). tileSheet must already be loaded, and marker categories index this array.
	/// </summary>
	internal static void BuildMarkerIcons(int count)
	{
		markerIcons = new Bitmap[count];
		int j = 0, k = 0;

		for (int i = 0; i < count; i++)
		{
			markerIcons[i] = new Bitmap(31, 31, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
			System.Drawing.Graphics g = Graphics.FromImage(markerIcons[i]);
			g.DrawImage(tileSheet, 0, 0, new Rectangle(j, k, 31, 31), GraphicsUnit.Pixel);
			g.Dispose();
			g = null;
			j += 32;
			if (j >= tileSheet.Width)
			{
				j = 0;
				k += 32;
			}
		}
	}

	/// <summary>
	/// A first pass checks whether every valid facet already has a cache file. If one is missing, a
	/// message is shown and the missing files are built behind a progress dialog. Each is decoded
	/// at full size, scaled down by 2 to the power of MapScale with nearest-neighbor sampling,
	/// reduced to a 256-color palette and written through WriteBmpToFile. All maps are then left
	/// unloaded, for LoadFacetMap to read when needed.
	/// </summary>
	void GenerateMapCaches() {
		int i;
		string fileName;
		bool allCached = true;

		for (i = 0; i < 10; i++) {
			if (facets[i].ID == -1) continue;
			fileName = StringDecryptor.DecodeString(-1095774485) + facets[i].ID + StringDecryptor.DecodeString(-1095774945);
			fileName = dataFolder + StringDecryptor.DecodeString(-1095774372) + fileName;
			if (!File.Exists(fileName)) {
				allCached = false;
			}
		}

		if (!allCached) {
			if (splashform != null) {
				Control.CheckForIllegalCrossThreadCalls = false;
				SplashForm.CloseSplash();
				Thread.Sleep(200);
				splashform.Dispose();
				splashform = null;
				splashthread = null;
			}
			Application.DoEvents();
			MessageBox.Show(StringDecryptor.DecodeString(-1095774972), StringDecryptor.DecodeString(-1095774802));
			float scale;
			int scaledWidth, scaledHeight;
			ProgressDialog m_pleasewait = new ProgressDialog();
			m_pleasewait.ShowProgress(this, StringDecryptor.DecodeString(-1095774756), false, false);
			for (i = 0; i < 10; i++) {
				if (facets[i].ID == -1) continue;
				// Progress is the slot index over 10, so it advances in tenths even when slots are
				// skipped.
				m_pleasewait.ReportProgress(i / 10d, StringDecryptor.DecodeString(-1095774733) + facets[i].Name);
				fileName = StringDecryptor.DecodeString(-1095774485) + facets[i].ID + StringDecryptor.DecodeString(-1095774945);
				fileName = dataFolder + StringDecryptor.DecodeString(-1095774372) + fileName;
				if (settings.UseECMaps) {
					if (!File.Exists(fileName) && File.Exists(settings.SAInstallPath + StringDecryptor.DecodeString(-1095774372) + facets[i].ECDDSName)) {

						Bitmap source = new Bitmap(facets[i].ECWidth, facets[i].ECHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
						BitmapData data = source.LockBits(new Rectangle(0, 0, facets[i].ECWidth, facets[i].ECHeight), ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

						DecompressDXT1_File(settings.SAInstallPath + StringDecryptor.DecodeString(-1095774372) + facets[i].ECDDSName, facets[i].ECWidth, facets[i].ECHeight, data.Scan0);
						source.UnlockBits(data);

						// With MapScale 1 the scale is 0.5, so a 7168-pixel-wide source becomes
						// 3584 pixels.
						scale = 1f / (1 << settings.MapScale);
						scaledWidth = (int)(facets[i].ECWidth * scale);
						scaledHeight = (int)(facets[i].ECHeight * scale);
						Bitmap scaled = new Bitmap(scaledWidth, scaledHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
						Graphics g = Graphics.FromImage(scaled);
						g.InterpolationMode = InterpolationMode.NearestNeighbor;
						g.DrawImage(source, 0, 0, scaledWidth, scaledHeight);
						g.Dispose();
						g = null;

						Quantizer quantizer = new Quantizer(256);
						Bitmap indexed = quantizer.Convert(scaled);

						WriteBmpToFile(fileName, indexed);

						quantizer = null;
						source.Dispose();
						source = null;
						scaled.Dispose();
						scaled = null;
						data = null;
						indexed.Dispose();
						indexed = null;
					}
				} else {
					if (!File.Exists(fileName) && File.Exists(settings.ClassicInstallPath + StringDecryptor.DecodeString(-1095774372) + facets[i].CLName)) {

						Bitmap source = new Bitmap(facets[i].CLWidth, facets[i].CLHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
						BitmapData data = source.LockBits(new Rectangle(0, 0, facets[i].CLWidth, facets[i].CLHeight), ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

						ClassicMapLoader.LoadTextureIntoBuffer(i, facets[i].CLWidth, facets[i].CLHeight, data.Scan0, data.Stride, settings.ClassicInstallPath, facets[i].CLName);
						source.UnlockBits(data);

						scale = 1f / (1 << settings.MapScale);
						scaledWidth = (int)(facets[i].CLWidth * scale);
						scaledHeight = (int)(facets[i].CLHeight * scale);
						Bitmap scaled = new Bitmap(scaledWidth, scaledHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
						Graphics g = Graphics.FromImage(scaled);
						g.InterpolationMode = InterpolationMode.NearestNeighbor;
						g.DrawImage(source, 0, 0, scaledWidth, scaledHeight);
						g.Dispose();
						g = null;

						Quantizer quantizer = new Quantizer(256);
						Bitmap indexed = quantizer.Convert(scaled);

						WriteBmpToFile(fileName, indexed);
						quantizer = null;
						source.Dispose();
						source = null;
						scaled.Dispose();
						scaled = null;
						data = null;
						indexed.Dispose();
						indexed = null;
					} else {
						// This branch also runs when the cache already exists; the message appears
						// only when the classic source file is missing.
						if (!File.Exists(settings.ClassicInstallPath + StringDecryptor.DecodeString(-1095774372) + facets[i].CLName))
							MessageBox.Show(StringDecryptor.DecodeString(-1095774751) + settings.ClassicInstallPath + StringDecryptor.DecodeString(-1095774372) + facets[i].CLName, StringDecryptor.DecodeString(-1095775148));
					}
				}
			}
			m_pleasewait.EndProgress();
		}
		for (i = 0; i < 10; i++)
			facetMaps[i] = null;
		GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
	}

	/// <summary>
	/// The whole BMP is built in a MemoryStream and passed through EncodeData before writing.
	/// GetBuffer can return an array longer than the data, so Length limits both the encoding and
	/// the write.
	/// </summary>
	void WriteBmpToFile(String filepath, Bitmap originalbmp) {
		MemoryStream MyMemoryStream = new MemoryStream();
		originalbmp.Save(MyMemoryStream, ImageFormat.Bmp);
		EncodeData(MyMemoryStream.GetBuffer(), MyMemoryStream.Length);
		BinaryWriter bw = new BinaryWriter(File.Open(filepath, FileMode.Create));
		bw.Write(MyMemoryStream.GetBuffer(), 0, (int)MyMemoryStream.Length);
		bw.Close();
		MyMemoryStream.Dispose();
		MyMemoryStream = null;
	}

	/// <summary>
	/// Reverses WriteBmpToFile: the file is read into the stream's own buffer, DecodeData runs over
	/// it, and the stream is rewound before the image is decoded.
	/// </summary>
	void ReadToBmp(String filepath, ref Bitmap originalbmp) {
		FileStream fs = File.OpenRead(filepath);
		MemoryStream MyMemoryStream = new MemoryStream();
		// SetLength makes the array behind GetBuffer at least as long as the file, so fs.Read can
		// fill it directly.
		MyMemoryStream.SetLength(fs.Length);
		fs.Read(MyMemoryStream.GetBuffer(), 0, (int)fs.Length);
		MyMemoryStream.Flush();
		fs.Close();
		DecodeData(MyMemoryStream.GetBuffer(), MyMemoryStream.Length);
		MyMemoryStream.Seek(0, System.IO.SeekOrigin.Begin);
		originalbmp = (Bitmap)Bitmap.FromStream(MyMemoryStream);
		MyMemoryStream.Dispose();
		MyMemoryStream = null;
		Application.DoEvents();
	}

	/// <summary>
	/// Does nothing for an out-of-range facet or one already loaded. Otherwise it disposes every
	/// loaded map first, so only the requested facet stays in memory. A missing cache file shows
	/// its warning once per run, tracked by cacheWarningShown, and leaves the entry null.
	/// </summary>
	void LoadFacetMap(int facet)
	{
		if (facet < 0 || facet >= 10)
			return;
		if (facetMaps[facet] != null)
			return;
		for (int i = 0; i < 10; i++) {
			if (facets[i].ID == -1) {
				if (facetMaps[i] != null)
					facetMaps[i].Dispose();
				facetMaps[i] = null;
			} else if (facetMaps[i] != null) {
				facetMaps[i].Dispose();
				facetMaps[i] = null;
			}
		}
		if (!File.Exists(dataFolder + StringDecryptor.DecodeString(-1095775158) + facets[facet].ID + StringDecryptor.DecodeString(-1095774945))) {
			if (!cacheWarningShown) {
				MessageBox.Show(StringDecryptor.DecodeString(-1095775107), StringDecryptor.DecodeString(-1095775057));
				cacheWarningShown = true;
			}
			return;
		}
		ReadToBmp(dataFolder + StringDecryptor.DecodeString(-1095775158) + facets[facet].ID + StringDecryptor.DecodeString(-1095774945), ref facetMaps[facet]);
		// Reads 256 palette entries, so the cache must be an indexed bitmap with a full 256-color
		// palette, as Quantizer(256) produces; for example, R 0x12, G 0x34, B 0x56 gives
		// 0xFF123456.
		for (int i = 0; i < 256; i++) {
			m_PalToARGB[i] = 0xFF000000u | (uint)facetMaps[facet].Palette.Entries[i].R << 16 | (uint)facetMaps[facet].Palette.Entries[i].G << 8 | facetMaps[facet].Palette.Entries[i].B;
		}
		GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
		for (int i = 0; i < 256; i++) {
			m_PalToARGB[i] = 0xFF000000u | (uint)facetMaps[facet].Palette.Entries[i].R << 16 | (uint)facetMaps[facet].Palette.Entries[i].G << 8 | facetMaps[facet].Palette.Entries[i].B;
		}
		mapState = 3;
	}

	/// <summary>
	/// Widens a fromBits channel to toBits with rounding; from 5 to 8 bits, 31 gives 255, 0 gives
	/// 0, and 16 gives (4096 + 128) &gt;&gt; 5 = 132, close to 16 * 255 / 31 = 131.6.
	/// </summary>
	int ExpandBits(int value, int fromBits, int toBits)
	{
		int bias = 1 << (fromBits - 1);
		int scaled = bias + value * ((1 << toBits) - 1);
		return (scaled + (scaled >> fromBits)) >> fromBits;
	}

	/// <summary>
	/// Decodes a DXT1 surface into a 32-bit buffer whose rows are exactly width * 4 bytes, writing
	/// blue, green, red and a zero alpha byte. width and height must be multiples of 4, and the
	/// file must hold one 8-byte block for each 4 by 4 tile.
	/// </summary>
	unsafe void DecompressDXT1_File(string path, int width, int height, IntPtr destination)
	{
		int i;
		ushort color0, color1;
		byte[] red = new byte[4];
		byte[] green = new byte[4];
		byte[] blue = new byte[4];
		BinaryReader reader;
		int blockX, blockY, col, row;
		byte bits, index;
		byte* pixels = (byte*)destination.ToPointer();

		reader = new BinaryReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
		// Skips the 128-byte DDS header: 32 values of 4 bytes each.
		for (i = 0; i < 32; i++)
			reader.ReadUInt32();

		for (blockY = 0; blockY < height; blockY += 4) {
			for (blockX = 0; blockX < width; blockX += 4) {
				color0 = reader.ReadUInt16();
				color1 = reader.ReadUInt16();
				// Each endpoint is RGB565; for example, color0 0xF800 expands to red 255, green 0,
				// blue 0.
				red[0] = (byte)ExpandBits(color0 >> 11 & 31, 5, 8);
				green[0] = (byte)ExpandBits(color0 >> 5 & 63, 6, 8);
				blue[0] = (byte)ExpandBits(color0 & 31, 5, 8);
				red[1] = (byte)ExpandBits(color1 >> 11 & 31, 5, 8);
				green[1] = (byte)ExpandBits(color1 >> 5 & 63, 6, 8);
				blue[1] = (byte)ExpandBits(color1 & 31, 5, 8);
				// The order of the endpoints picks the mode: four colors with two interpolations a
				// third of the way in, or three colors plus black at index 3. Integer division
				// truncates, so endpoints 255 and 0 give 170 for red[2].
				if (color0 > color1) {
					red[2] = (byte)(red[0] * 2 / 3 + red[1] / 3);
					green[2] = (byte)(green[0] * 2 / 3 + green[1] / 3);
					blue[2] = (byte)(blue[0] * 2 / 3 + blue[1] / 3);
					red[3] = (byte)(red[1] * 2 / 3 + red[0] / 3);
					green[3] = (byte)(green[1] * 2 / 3 + green[0] / 3);
					blue[3] = (byte)(blue[1] * 2 / 3 + blue[0] / 3);
				} else {
					red[2] = (byte)(red[0] / 2 + red[1] / 2);
					green[2] = (byte)(green[0] / 2 + green[1] / 2);
					blue[2] = (byte)(blue[0] / 2 + blue[1] / 2);
					red[3] = green[3] = blue[3] = 0;
				}
				for (row = 0; row < 4; row++) {
					// One byte per row holds four 2-bit indexes, with the lowest bits belonging to
					// the leftmost pixel.
					bits = reader.ReadByte();
					for (col = 0; col < 4; col++) {
						index = (byte)(bits & 3);
						pixels[((blockY + row) * width + (blockX + col)) * 4 + 3] = 0;
						pixels[((blockY + row) * width + (blockX + col)) * 4 + 2] = red[index];
						pixels[((blockY + row) * width + (blockX + col)) * 4 + 1] = green[index];
						pixels[((blockY + row) * width + (blockX + col)) * 4] = blue[index];
						bits >>= 2;
					}
				}
			}
		}
		reader.Close();
		reader = null;
	}

	/// <summary>
	/// In EC mode the position comes from a file, so only the timer is started. Otherwise the
	/// source window is looked up, and a handle that differs from m_server triggers a new
	/// registration. In every path the timer ends up enabled.
	/// </summary>
	void ConnectAttach()
	{
		if (settings.UseEC) {
			if (!timer1.Enabled) {
				update = DateTime.Now;
				timer1.Enabled = true;
			}
			return;
		}
		long ret;
		IntPtr window = FindWindow(StringDecryptor.DecodeString(-1095775023), StringDecryptor.DecodeString(-1095775023));
		if (m_server == IntPtr.Zero || m_server.ToInt64() != window.ToInt64()) {
			m_server = window;
			if (m_server != IntPtr.Zero) {
				if (debugLogging) {
					StreamWriter sw = File.AppendText(dataFolder + StringDecryptor.DecodeString(-1095771373));
					sw.WriteLine(string.Concat(StringDecryptor.DecodeString(-1095771391), DateTime.Now.ToShortDateString(), StringDecryptor.DecodeString(-1095771383), DateTime.Now.ToShortTimeString(), StringDecryptor.DecodeString(-1095774985)));
					sw.Close();
				}
				StringBuilder windowText = new StringBuilder(510);
				// Message 1224 carries this form's handle with lParam 1; a return of 2 is retried
				// once, and anything other than 1 drops the connection.
				ret = SendMessage((int)m_server, 13, 510, windowText);
				ret = SendMessage((int)m_server, 1224, (int)this.Handle, 1);
				if (ret == 2)
					ret = SendMessage((int)m_server, 1224, (int)this.Handle, 1);
				if (ret != 1) {
					m_server = IntPtr.Zero;
					if (debugLogging) {
						StreamWriter sw = File.AppendText(dataFolder + StringDecryptor.DecodeString(-1095771373));
						sw.WriteLine(string.Concat(StringDecryptor.DecodeString(-1095771391), DateTime.Now.ToShortDateString(), StringDecryptor.DecodeString(-1095771383), DateTime.Now.ToShortTimeString(), StringDecryptor.DecodeString(-1095774999)));
						sw.Close();
					}
				} else {
					// After registering, message 1232 must return 1, or 1224 is sent again and the
					// connection is dropped.
					ret = SendMessage((int)m_server, 1232, 0, 0);
					if (ret != 1) {
						ret = SendMessage((int)m_server, 1224, (int)this.Handle, 1);
						m_server = IntPtr.Zero;
						if (debugLogging) {
							StreamWriter sw = File.AppendText(dataFolder + StringDecryptor.DecodeString(-1095771373));
							sw.WriteLine(string.Concat(StringDecryptor.DecodeString(-1095771391), DateTime.Now.ToShortDateString(), StringDecryptor.DecodeString(-1095771383), DateTime.Now.ToShortTimeString(), StringDecryptor.DecodeString(-1095777488)));
							sw.Close();
						}
					}
				}
			}
		}
		if (!timer1.Enabled) {
			update = DateTime.Now;
			timer1.Enabled = true;
		}
	}

	/// <summary>
	/// Polls the local player position and recenters the view only when X, Y or facet changed, so
	/// the user's own panning holds until the player moves.
	/// </summary>
	void Form_update()
	{
		StreamReader sr;
		string line;
		string[] parameter;
		int pos, end, result;
		int px = clients[activeClientIndex].X;
		int py = clients[activeClientIndex].Y;
		int pF = clients[activeClientIndex].Facet;
		if (!settings.UseEC)
		{
			if (m_server != IntPtr.Zero)
			{
				// Message 1226 returns the position packed with X in the low 16 bits and Y above
				// them; for example, 0x06580528 gives X 1320 and Y 1624. A return of 0 or -1 means
				// the source is gone.
				result = SendMessage((int)m_server, 1226, 0, 0);
				if (result == 0 || result == -1) {
					result = SendMessage((int)m_server, 1224, (int)this.Handle, 1);
					if (result == 1)
						result = SendMessage((int)m_server, 1224, (int)this.Handle, 1);
					m_server = IntPtr.Zero;
				} else {
					clients[activeClientIndex].X = result & 65535;
					clients[activeClientIndex].Y = result >> 16;
					// The window message carries no facet, so the static currentFacet is reported
					// instead.
					clients[activeClientIndex].Facet = currentFacet;
					pollCount++;
					// Every fifth successful poll also sends message 1232.
					if (pollCount >= 5) {
						result = SendMessage((int)m_server, 1232, 0, 0);
						pollCount = 0;
					}
				}
			}
		}
		else
		{
			// Without the position file the player is placed at 1323, 1624 on facet 1.
			if (!File.Exists(settings.SAInstallPath + StringDecryptor.DecodeString(-1095777443))) {
				clients[activeClientIndex].X = 1323;
				clients[activeClientIndex].Y = 1624;
				clients[activeClientIndex].Facet = 1;
				FacetSelect(1);
				immediateRefresh = true;
				return;
			}
			line = string.Empty;
			try {
				sr = new StreamReader(File.Open(settings.SAInstallPath + StringDecryptor.DecodeString(-1095777443), FileMode.Open, FileAccess.Read));
			} catch { return; }
			try {
				line = sr.ReadLine();
			}
			catch { sr.Close(); return; }
			sr.Close();
			if (line == null || line.Length < 3) return;
			pos = line.IndexOf(StringDecryptor.DecodeString(-1095777463));
			end = line.IndexOf('!');
			// A line cut short before '!' or the three numbers is skipped.
			if (end >= pos + 3) {
				line = line.Substring(pos + 3, end - (pos + 3));
				line = line.Trim(); line = line.Trim(); line = line.Trim();
				// The text after the marker and before '!' is read as facet, x, y; for example,
				// "1, 1500, 2000" gives facet 1, x 1500, y 2000, since int.TryParse accepts
				// surrounding spaces, and a facet of -1 is ignored.
				parameter = line.Split(',');
				int facet, x, y;
				if (parameter.Length >= 3 && int.TryParse(parameter[0], out facet) && int.TryParse(parameter[1], out x) && int.TryParse(parameter[2], out y) && facet != -1)
				{
					clients[activeClientIndex].Facet = facet;
					clients[activeClientIndex].X = x;
					clients[activeClientIndex].Y = y;
				}
			}
		}
		if (px != clients[activeClientIndex].X || py != clients[activeClientIndex].Y || pF != clients[activeClientIndex].Facet) {
			cmapx = clients[activeClientIndex].X;
			cmapy = clients[activeClientIndex].Y;
			cmapf = clients[activeClientIndex].Facet;
			FacetSelect(cmapf);
			immediateRefresh = true;
		}
	}

	/// <summary>
	/// Scales by zoom and, when Tilt is on, rotates by rotation times 45 degrees: 1 goes from map
	/// to screen, -1 from screen back to map. With tilt, x 10, y 0 and rotation 1 give 7, 7 after
	/// truncation.
	/// </summary>
	void Form_coord_transform(ref int x, ref int y, float zoom, int rotation)
	{
		x = (int)(x * zoom);
		y = (int)(y * zoom);
		if (settings.Tilt) {
			int rx = (int)(Math.Cos(rotation * Math.PI / 4d) * x - Math.Sin(rotation * Math.PI / 4d) * y);
			int ry = (int)(Math.Sin(rotation * Math.PI / 4d) * x + Math.Cos(rotation * Math.PI / 4d) * y);
			x = rx;
			y = ry;
		}
	}

	/// <summary>
	/// Float version used for distances and velocities; without tilt fractions are kept, but the
	/// tilted results are truncated to whole numbers by the int casts.
	/// </summary>
	void Form_coord_transform(ref float x, ref float y, float zoom, int rotation)
	{
		x = x * zoom;
		y = y * zoom;
		if (settings.Tilt) {
			float rx = (int)(Math.Cos(rotation * Math.PI / 4d) * x - Math.Sin(rotation * Math.PI / 4d) * y);
			float ry = (int)(Math.Sin(rotation * Math.PI / 4d) * x + Math.Cos(rotation * Math.PI / 4d) * y);
			x = rx;
			y = ry;
		}
	}

	/// <summary>
	/// Draws every visible marker icon and then the label of the hovered one.
	/// </summary>
	void DrawMarkers(ref Graphics g)
	{
		int minX, minY, maxX, maxY, sx, sy, i, category;
		bool found;
		int foundIndex, halfText;
		Rectangle textRect;
		SizeF textSize;
		SolidBrush backBrush;
		float scale = settings.Zoom * (1 << settings.MapScale);
		sx = ClientSize.Width;
		sy = ClientSize.Height;
		// The search box is 1.5 times the client size divided by Zoom times 2 to the power of
		// MapScale; with a 300 by 300 client, Zoom 1 and MapScale 0, it reaches 225 map units on
		// each side of the center.
		sx = (int)(sx * 1.5f / scale) / 2;
		sy = (int)(sy * 1.5f / scale) / 2;
		minX = (int)cmapx - sx;
		minY = (int)cmapy - sy;
		maxX = (int)cmapx + sx;
		maxY = (int)cmapy + sy;
		// firstVisible and lastVisible are reset to 999999 and 0 and end up as the first and last
		// drawn indexes; with nothing drawn they keep those values.
		markers.firstVisible = 999999;
		markers.lastVisible = 0;
		found = false;
		foundIndex = 0;
		for (i = 0; i < markers.objectCount; i++) {
			// A marker without a valid fileid is matched to a source file by name, and the result
			// is stored on the marker; markers with a name shorter than 3 characters, or no match,
			// are skipped.
			if (markers.objects[i].fileid < 0 || markers.objects[i].fileid >= markers.sourceFileCount) {
				if (markers.objects[i].file == null || markers.objects[i].file.Length < 3)
					continue;
				markers.objects[i].fileid = markers.FindSourceFileIndex(Path.GetFileNameWithoutExtension(markers.objects[i].file));
				if (markers.objects[i].fileid < 0)
					continue;
			}
			if (!fShowObj[markers.objects[i].fileid])
				continue;
			// A facet of -1 shows on facets 0 and 1 only.
			if (markers.objects[i].facet == -1) {
				if (cmapf > 1)
					continue;
			} else if (markers.objects[i].facet != cmapf)
				continue;
			if (submenuShowOnlyTowns.Checked && !markers.objects[i].town)
				continue;
			if (markers.objects[i].y < minY)
				continue;
			// Stopping at the first entry below the view relies on objects being sorted by
			// ascending y. An unsorted list would silently lose markers.
			if (markers.objects[i].y > maxY)
				break;
			if (markers.objects[i].x < minX || markers.objects[i].x > maxX)
				continue;
			category = markers.objects[i].category;
			if (category == -1)
				continue;
			if (i < markers.firstVisible)
				markers.firstVisible = i;
			markers.lastVisible = i;
			// The hover box is 10 divided by scale units on each side of the marker, so ±5 at
			// scale 2; the last matching marker drawn wins.
			if (hoverX >= markers.objects[i].x - 10f / scale && hoverX <= markers.objects[i].x + 10f / scale && hoverY >= markers.objects[i].y - 10f / scale && hoverY <= markers.objects[i].y + 10f / scale) {
				found = true;
				foundIndex = i;
			}
			sx = markers.objects[i].x - (int)cmapx;
			sy = markers.objects[i].y - (int)cmapy;
			Form_coord_transform(ref sx, ref sy, settings.Zoom, 1);
			sx += ClientSize.Width / 2;
			sy += ClientSize.Height / 2;
			// Icons are 31 pixels wide, so subtracting 15 centers them on the point.
			g.DrawImageUnscaled(markerIcons[category], sx - 15, sy - 15);
		}
		// The label sits 20 pixels above the marker, centered, and is kept 4 pixels inside the
		// client edges. The menu text changes only when the hover state flips, and the early
		// return skips the reset below.
		if (found) {
			if (!hoverMarker)
				addCoordsToolStripMenuItem.Text = StringDecryptor.DecodeString(-1095777433);
			hoverMarker = true;
			hoverMarkerIndex = foundIndex;
			sx = markers.objects[foundIndex].x - (int)cmapx;
			sy = markers.objects[foundIndex].y - (int)cmapy;
			Form_coord_transform(ref sx, ref sy, settings.Zoom, 1);
			sx += ClientSize.Width / 2;
			sy += ClientSize.Height / 2;
			textSize = g.MeasureString(markers.objects[foundIndex].desc, labelFont);
			textRect = new Rectangle(0, 0, (int)textSize.Width, (int)textSize.Height);
			halfText = textRect.Width / 2;
			sx -= halfText;
			sy -= 20;
			if (sx < 4) sx = 4;
			if (sy < 4) sy = 4;
			if (sx + textRect.Width >= ClientSize.Width - 4)
				sx = ClientSize.Width - textRect.Width - 4;
			if (sy + textRect.Height >= ClientSize.Height - 4)
				sy = ClientSize.Height - textRect.Height - 4;
			backBrush = new SolidBrush(Color.FromArgb(128, 0, 0, 0));
			g.FillRectangle(backBrush, sx - 2, sy - 2, textRect.Width + 4, textRect.Height + 4);
			g.DrawString(markers.objects[foundIndex].desc, labelFont, shadowBrush, sx + 2, sy + 2);
			g.DrawString(markers.objects[foundIndex].desc, labelFont, labelBrush, sx, sy);
			backBrush.Dispose();
			return;
		}
		if (hoverMarker) {
			hoverMarker = false;
			hoverMarkerIndex = -1;
			addCoordsToolStripMenuItem.Text = StringDecryptor.DecodeString(-1095775647);
		}
	}

	/// <summary>
	/// Draws an arrow toward a target. On another facet it shows a spinning arrow at the top center
	/// with the first three letters of that facet's name, so Name must have at least 3 characters.
	/// On the same facet the arrow points at the target and is pulled in to the screen edge when
	/// the target is off screen.
	/// </summary>
	void Form_position(ref Graphics g, int targetX, int targetY, int facet)
	{
		int px, py, code, frame;
		float distance_x, distance_y, clipped_x, clipped_y, angle;
		int centerX = (ClientSize.Width - 32) / 2;
		int centerY = (ClientSize.Height - 32) / 2;
		int halfW = ClientSize.Width / 2;
		int halfH = ClientSize.Height / 2;
		if (facet != cmapf) {
			// Adding 17 frames per 100 ms step and masking with 63 passes through all 64 frames,
			// because 17 and 64 share no factor.
			frame = (int)(intervalCount * 17L & 63L);
			g.DrawImage(arrowSheet, halfW - 15, 2, new Rectangle(frame * 30, 0, 30, 30), GraphicsUnit.Pixel);
			g.DrawString(facets[facet].Name.Substring(0, 3), labelFont, shadowBrush, halfW - 15 - 1, 29f);
			g.DrawString(facets[facet].Name.Substring(0, 3), labelFont, attWhiteBrush, halfW - 15, 30f);
			return;
		}
		px = (int)cmapx;
		py = (int)cmapy;
		distance_x = targetX - px;
		distance_y = targetY - py;
		// The angle is measured so that, before tilt, a target straight below uses frame 0, one to
		// the right frame 16 and one straight above frame 32; each frame covers 5.625 degrees (360
		// / 64).
		angle = (float)(Math.Atan2(distance_y, distance_x) * 57.29577951308232);
		if (angle < 0f) angle = 360f + angle;
		angle = (angle + 270f) % 360f;
		if (settings.Tilt) {
			angle = (angle + 45f) % 360f;
		}
		angle = 360f - angle;
		Form_coord_transform(ref distance_x, ref distance_y, settings.Zoom, 1);
		// Each pass shrinks the offset along its own direction until it fits within ±centerX and
		// ±centerY. With a 300 by 300 client, centerX is 134, so (400, 100) becomes (134, 33.5).
		code = ClipCode((int)distance_x, (int)distance_y, centerX, centerY);
		clipped_x = distance_x;
		clipped_y = distance_y;
		while (code != 0) {
			if ((code & 1) != 0) {
				clipped_y = centerY;
				clipped_x = distance_x * clipped_y / distance_y;
			} else if ((code & 2) != 0) {
				clipped_y = -centerY;
				clipped_x = distance_x * clipped_y / distance_y;
			} else if ((code & 4) != 0) {
				clipped_x = centerX;
				clipped_y = distance_y * clipped_x / distance_x;
			} else if ((code & 8) != 0) {
				clipped_x = -centerX;
				clipped_y = distance_y * clipped_x / distance_x;
			}
			distance_x = clipped_x;
			distance_y = clipped_y;
			code = ClipCode((int)distance_x, (int)distance_y, centerX, centerY);
		}
		frame = (int)(angle / 5.625f);
		// An angle of exactly 360 gives frame 64, which is wrapped to 0.
		if (frame == 64) frame = 0;
		g.DrawImage(arrowSheet, distance_x + halfW - 15f, distance_y + halfH - 15f, new Rectangle(frame * 30, 0, 30, 30), GraphicsUnit.Pixel);
	}

	/// <summary>
	/// Returns a single flag, tested in the order below, above, right, left, so a corner point is
	/// clipped one edge per call.
	/// </summary>
	int ClipCode(int x, int y, int width, int height) {
		if (y > height)
			return 1;
		if (y < -height)
			return 2;
		if (x > width)
			return 4;
		if (x < -width)
			return 8;
		return 0;
	}

	/// <summary>
	/// Integer form of the clipping loop in Form_position; the integer division truncates each
	/// clipped coordinate.
	/// </summary>
	void ClipToView(int x, int y, int width, int height, out int clippedX, out int clippedY)
	{
		int code = ClipCode(x, y, width, height);
		int nx = x;
		int ny = y;
		for (; code != 0; code = ClipCode(x, y, width, height)) {
			if ((code & 1) != 0) {
				ny = height;
				nx = x * ny / y;
			} else if ((code & 2) != 0) {
				ny = -height;
				nx = x * ny / y;
			} else if ((code & 4) != 0) {
				nx = width;
				ny = y * nx / x;
			} else if ((code & 8) != 0) {
				nx = -width;
				ny = y * nx / x;
			}
			x = nx;
			y = ny;
		}
		clippedX = x;
		clippedY = y;
	}

	/// <summary>
	/// Facets 0 and 1 use a second origin in the region with x at least 5120 and y at least 2304;
	/// every other case uses 1323, 1624, as FacetOriginY does for the y value.
	/// </summary>
	internal static int FacetOriginX(int x, int y, int facet)
	{
		if (facet == 0 || facet == 1) {
			if (x >= 5120 && y >= 2304)
				return 5936;
		}
		return 1323;
	}

	internal static int FacetOriginY(int x, int y, int facet)
	{
		if (facet == 0 || facet == 1) {
			if (x >= 5120 && y >= 2304)
				return 3112;
		}
		return 1624;
	}

	/// <summary>
	/// Turns the tile offset from the origin into arc minutes, with 21600 per 5120 tiles across and
	/// per 4096 tiles down, wrapped into -10800..10800. For example, x 1835, y 2136 on facet 1
	/// gives 36 degrees 0 minutes one way and 45 degrees 0 minutes the other.
	/// </summary>
	internal static string FormatCoordinates(int x, int y, int facet)
	{
		float lon, lat;
		string latDir = StringDecryptor.DecodeString(-1095771707);
		string lonDir = StringDecryptor.DecodeString(-1095771675);
		int originX = FacetOriginX(x, y, facet);
		int originY = FacetOriginY(x, y, facet);
		lon = 21600f * (x - originX) / 5120f;
		lat = 21600f * (y - originY) / 4096f;
		if (lon > 10800f) lon -= 21600f;
		if (lon <= -10800f) lon += 21600f;
		if (lat > 10800f) lat -= 21600f;
		if (lat <= -10800f) lat += 21600f;
		if (lat < 0f) {
			latDir = StringDecryptor.DecodeString(-1095771683);
			lat = -lat;
		}
		if (lon < 0f) {
			lonDir = StringDecryptor.DecodeString(-1095771651);
			lon = -lon;
		}
		string latText = (int)(lat / 60f) + StringDecryptor.DecodeString(-1095771742) + (int)(lat % 60f) + StringDecryptor.DecodeString(-1095772126) + latDir;
		string lonText = (int)(lon / 60f) + StringDecryptor.DecodeString(-1095771742) + (int)(lon % 60f) + StringDecryptor.DecodeString(-1095772126) + lonDir;
		return latText + StringDecryptor.DecodeString(-1095771383) + lonText;
	}

	/// <summary>
	/// Reads degrees.minutes input and returns the tile X; for example, 36.30 with the non-negative
	/// direction is 2190 minutes, and 2190 / 21600 * 5120 + 1323 gives 1842. The origin is fixed at
	/// 1323, 1624, and results wrap into 0..5119 and 0..4095.
	/// </summary>
	internal static int ToTileX(double latitude, double longitude, string latDir, string lonDir)
	{
		double lonMinutes, latMinutes;
		int tileX, tileY;
		int originX = 1323;
		int originY = 1624;
		if (latDir == StringDecryptor.DecodeString(-1095771683))
			latMinutes = -1d * Math.Ceiling(latitude) * 60d + latitude % 1d * 100d;
		else
			latMinutes = Math.Floor(latitude) * 60d + latitude % 1d * 100d;
		if (lonDir == StringDecryptor.DecodeString(-1095771651))
			lonMinutes = -1d * Math.Ceiling(longitude) * 60d + longitude % 1d * 100d;
		else
			lonMinutes = Math.Floor(longitude) * 60d + longitude % 1d * 100d;
		tileX = (int)(lonMinutes / 21600d * 5120d + originX);
		tileY = (int)(latMinutes / 21600d * 4096d + originY);
		if (tileX < 0) tileX += 5120;
		if (tileX >= 5120) tileX -= 5120;
		if (tileY < 0) tileY += 4096;
		if (tileY >= 4096) tileY -= 4096;
		return tileX;
	}

	/// <summary>
	/// Same calculation as ToTileX, returning the Y tile, scaled by 4096 instead of 5120.
	/// </summary>
	internal static int ToTileY(double latitude, double longitude, string latDir, string lonDir)
	{
		double lonMinutes, latMinutes;
		int tileX, tileY;
		int originX = 1323;
		int originY = 1624;
		if (latDir == StringDecryptor.DecodeString(-1095771683))
			latMinutes = -1d * Math.Ceiling(latitude) * 60d + latitude % 1d * 100d;
		else
			latMinutes = Math.Floor(latitude) * 60d + latitude % 1d * 100d;
		if (lonDir == StringDecryptor.DecodeString(-1095771651))
			lonMinutes = -1d * Math.Ceiling(longitude) * 60d + longitude % 1d * 100d;
		else
			lonMinutes = Math.Floor(longitude) * 60d + longitude % 1d * 100d;
		tileX = (int)(lonMinutes / 21600d * 5120d + originX);
		tileY = (int)(latMinutes / 21600d * 4096d + originY);
		if (tileX < 0) tileX += 5120;
		if (tileX >= 5120) tileX -= 5120;
		if (tileY < 0) tileY += 4096;
		if (tileY >= 4096) tileY -= 4096;
		return tileY;
	}

	/// <summary>
	/// Install paths come from values under HKEY_LOCAL_MACHINE with trailing backslashes removed,
	/// and the defaults are kept when a value is missing or at most one character long. Window
	/// geometry is taken from the form as it is now.
	/// </summary>
	void ResetSettings()
	{
		settings.UseEC = false;
		settings.SAInstallPath = StringDecryptor.DecodeString(-1095777390);
		settings.ClassicInstallPath = StringDecryptor.DecodeString(-1095777313);
		string classicPath, saPath;
		RegistryKey key = Registry.LocalMachine.OpenSubKey(StringDecryptor.DecodeString(-1095777769));
		if (key != null) {
			classicPath = (string)key.GetValue(StringDecryptor.DecodeString(-1095777759));
			if (classicPath != null && classicPath.Length > 1) {
				classicPath = classicPath.TrimEnd(new char[] { '\\' });
				settings.ClassicInstallPath = classicPath;
			}
			key.Close();
		}
		key = Registry.LocalMachine.OpenSubKey(StringDecryptor.DecodeString(-1095777712));
		if (key != null) {
			saPath = (string)key.GetValue(StringDecryptor.DecodeString(-1095777636));
			if (saPath != null && saPath.Length > 1) {
				saPath = saPath.TrimEnd(new char[] { '\\' });
				settings.SAInstallPath = saPath;
			}
			key.Close();
		}
		settings.x = Location.X;
		settings.y = Location.Y;
		settings.w = Size.Width;
		settings.h = Size.Height;
		settings.OnTop = false;
		settings.BorderLess = false;
		settings.GuiUpdateRate = 30;
		settings.PosUpdateRate = 4;
		settings.Tilt = false;
		settings.Zoom = 1f;
		settings.MapScale = 0;
		settings.ShowServer = false;
		settings.ShowCoors = 0;
		settings.UserName = string.Empty;
		settings.PasswordHash = string.Empty;
		settings.Address = string.Empty;
		settings.port = 0;
		settings.LastX = 1323;
		settings.LastY = 1624;
		settings.LastF = 1;
		settings.ShowServerLines = false;
	}

	/// <summary>
	/// Applies the border style and the saved geometry without the ExtraHeight shift that
	/// PromptResize does.
	/// </summary>
	void Setwin() {
		if (settings.BorderLess) {
			this.FormBorderStyle = FormBorderStyle.None;
			menuItemBorderLess.Checked = true;
		} else {
			this.FormBorderStyle = FormBorderStyle.Sizable;
			menuItemBorderLess.Checked = false;
		}
		Location = new Point(settings.x, settings.y);
		Size = new Size(settings.w, settings.h);
	}

	/// <summary>
	/// When the borderless state changes, settings.y moves by ExtraHeight so the client area stays
	/// in place on screen; for example, with ExtraHeight 23, going borderless moves y from 100 to
	/// 123.
	/// </summary>
	void PromptResize() {
		if (settings.BorderLess) {
			if (isBorderLess != settings.BorderLess) {
				settings.y += ExtraHeight;
				this.FormBorderStyle = FormBorderStyle.None;
				menuItemBorderLess.Checked = true;
			}
		} else {
			if (isBorderLess != settings.BorderLess) {
				settings.y -= ExtraHeight;
				this.FormBorderStyle = FormBorderStyle.Sizable;
				menuItemBorderLess.Checked = false;
			}
		}
		isBorderLess = settings.BorderLess;
		Application.DoEvents();
		Location = new Point(settings.x, settings.y);
		Size = new Size(settings.w, settings.h);
	}

	/// <summary>
	/// Must run before Setwin removes the border, because both measurements need the sizable frame:
	/// a 328-wide form with a 312-wide client gives borderWidth 8, and a height of 330 over a
	/// client height of 291 gives ExtraHeight 39 - 16 = 23.
	/// </summary>
	void MainFormLoad(object sender, EventArgs e)
	{
		isBorderLess = settings.BorderLess;
		borderWidth = (this.Width - ClientSize.Width) / 2;
		ExtraHeight = this.Height - ClientSize.Height - 2 * borderWidth;
		Location = new Point(settings.x, settings.y);
		Size = new Size(settings.w, settings.h);
		Setwin();
		if (settings.Tilt) {
			rotateMapToolStripMenuItem.Checked = true;
		} else {
			rotateMapToolStripMenuItem.Checked = false;
		}

		if (settings.ShowCoors == 0) {
			coordsHexToolStripMenuItem.Checked = true;
			coordsDecimalToolStripMenuItem.Checked = false;
			coordsTraditionalToolStripMenuItem.Checked = false;
		} else if (settings.ShowCoors == 1) {
			coordsHexToolStripMenuItem.Checked = false;
			coordsDecimalToolStripMenuItem.Checked = true;
			coordsTraditionalToolStripMenuItem.Checked = false;
		} else {
			coordsHexToolStripMenuItem.Checked = false;
			coordsDecimalToolStripMenuItem.Checked = false;
			coordsTraditionalToolStripMenuItem.Checked = true;
		}
		if (splashform != null) {
			Control.CheckForIllegalCrossThreadCalls = false;
			SplashForm.CloseSplash();
			Thread.Sleep(200);
			splashform.Dispose();
			splashform = null;
			splashthread = null;
		}
		GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
		update = DateTime.Now;
	}

	/// <summary>
	/// When the client width is above 0, the work bitmap is reallocated as a square 1.75 times the
	/// longer client side, so a 300 by 200 client gives 525 by 525. The new geometry is then saved
	/// to settings and reapplied.
	/// </summary>
	void MainFormResize(object sender, EventArgs e)
	{
		int x, y;
		if (ClientSize.Width > 0) {
			if (gfxgreyedmap != null)
				gfxgreyedmap.Dispose();
			gfxgreyedmap = null;
			x = ClientSize.Width;
			y = ClientSize.Height;
			if (x > y)
				y = x;
			else
				x = y;
			x = (int)(x * 1.75f);
			y = (int)(y * 1.75f);
			gfxgreyedmap = new Bitmap(x, y, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
		}
		settings.x = Location.X; settings.y = Location.Y; settings.w = Size.Width; settings.h = Size.Height;

		PromptResize();
		this.Refresh();
	}

	void MainFormFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
	{
		if (attach) {
			ClientLink.Logout();
			attach = false;
		}

		// The sizable border is restored before the geometry is read below, and the flag is then
		// set back so the next start still opens borderless.
		if (settings.BorderLess) {
			FormBorderStyle = FormBorderStyle.Sizable;
			settings.BorderLess = false;
			Application.DoEvents();
			Application.DoEvents();
			settings.BorderLess = true;
		}
		Application.DoEvents();

		if (m_server != IntPtr.Zero) {
			if (debugLogging) {
				StreamWriter sw = File.AppendText(dataFolder + StringDecryptor.DecodeString(-1095771373));
				sw.WriteLine(string.Concat(StringDecryptor.DecodeString(-1095771391), DateTime.Now.ToShortDateString(), StringDecryptor.DecodeString(-1095771383), DateTime.Now.ToShortTimeString(), StringDecryptor.DecodeString(-1095777653)));
				sw.Close();
			}
			// Sends message 1224 with lParam 0, repeated once if the first call returns 1.
			int ret = SendMessage((int)m_server, 1224, (int)this.Handle, 0);
			if (ret == 1)
				ret = SendMessage((int)m_server, 1224, (int)this.Handle, 0);
		}
		m_server = IntPtr.Zero;
		System.Threading.Thread.Sleep(250);
		// The saved X and Y are updated only when they are positive.
		if (Location.X > 0)
			settings.x = Location.X;
		if (Location.Y > 0)
			settings.y = Location.Y;
		settings.w = Size.Width; settings.h = Size.Height;

		settings.LastX = (int)cmapx;
		settings.LastY = (int)cmapy;
		settings.LastF = cmapf;

		// Rebuilt in the same prefix, name, suffix form that AddFileMenuItem searches for.
		settings.filters = string.Empty;
		for (int i = 0; i < markers.sourceFileCount; i++) {
			if (!filterItems[i].Checked) {
				settings.filters += StringDecryptor.DecodeString(-1095772324) + Path.GetFileNameWithoutExtension(markers.sourceFiles[i]) + StringDecryptor.DecodeString(-1095771383);
			}
		}

		FileStream fs = new FileStream(dataFolder + StringDecryptor.DecodeString(-1095774396), FileMode.Create, FileAccess.Write);
		XmlSerializer serializer = new XmlSerializer(settings.GetType());
		serializer.Serialize(fs, settings);
		fs.Close();
	}

	void MainFormFormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
	{
	}

	void MainFormPaint(object sender, System.Windows.Forms.PaintEventArgs e)
	{
		Form_Paint(e.Graphics);
	}

	/// <summary>
	/// Filling every slot with the press point makes any pair of samples read read as no movement
	/// until the mouse actually drags. Starting at index 1 makes the press point the newest sample
	/// for the first MouseMove, and any running inertia stops.
	/// </summary>
	void MainFormMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		fmouseindex = 0;
		for (int i = 0; i < 16; i++) {
			fmouseX[i] = e.X;
			fmouseY[i] = e.Y;
			fmousetime[i] = DateTime.Now;
		}
		vecx = vecy = 0f;
		fmouseindex++;
		this.Cursor = Cursors.Hand;
	}

	/// <summary>
	/// Looks back through up to 10 sample pairs for one that is under 250 ms apart, moved more than
	/// 3 pixels on some axis and ended less than 50 ms before release. From that pair it sets a
	/// velocity per timer tick; for example, 12 pixels over 40 ms with a 33 ms interval gives 9.9,
	/// truncated to 9, then rotated back into map orientation.
	/// </summary>
	void MainFormMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		DateTime curr = DateTime.Now.AddSeconds(-0.05);
		int idx = (fmouseindex - 1) & 15;
		TimeSpan dtime = fmousetime[idx] - fmousetime[(idx - 1) & 15];
		float dx = fmouseX[(idx - 1) & 15] - fmouseX[idx];
		float dy = fmouseY[(idx - 1) & 15] - fmouseY[idx];

		for (int i = 0; i < 10; i++) {
			dtime = fmousetime[idx] - fmousetime[(idx - 1) & 15];
			dx = fmouseX[(idx - 1) & 15] - fmouseX[idx];
			dy = fmouseY[(idx - 1) & 15] - fmouseY[idx];
			if (dtime.TotalMilliseconds > 0 && dtime.TotalMilliseconds < 250 && (Math.Abs(dx) > 3 || Math.Abs(dy) > 3) && fmousetime[idx] > curr)
				break;
			idx--;
			idx &= 15;
		}
		if (dtime.TotalMilliseconds > 0 && dtime.TotalMilliseconds < 250 && (Math.Abs(dx) > 3 || Math.Abs(dy) > 3) && fmousetime[idx] > curr)
		{
			vecx = (int)(dx * timer1.Interval / (float)dtime.TotalMilliseconds);
			vecy = (int)(dy * timer1.Interval / (float)dtime.TotalMilliseconds);
			Form_coord_transform(ref vecx, ref vecy, 1, -1);
		}
		else
		{
			vecx = 0f;
			vecy = 0f;
		}
		this.Cursor = Cursors.Default;
	}

	void MenuItemBorderLessClick(object sender, EventArgs e)
	{
		bool val = menuItemBorderLess.Checked;
		menuItemBorderLess.Checked = !val;
		settings.BorderLess = !val;
		Setwin();
	}

	void MenuItemAlwaysOnTopClick(object sender, EventArgs e)
	{
		bool val = menuItemAlwaysOnTop.Checked;
		menuItemAlwaysOnTop.Checked = !val;
		settings.OnTop = (!val);
		if (settings.OnTop)
			TopMost = true;
		else
			TopMost = false;
	}

	/// <summary>
	/// After OK, the filters are rebuilt and the settings saved, and always-on-top is reapplied.
	/// When cacheInvalid is set, loaded maps are disposed, cache files named with slot numbers 0 to
	/// 9 are deleted and the window closes.
	/// </summary>
	void MenuOptionsClick(object sender, EventArgs e)
	{
		Form optionsForm = new OptionsForm();
		DialogResult result = optionsForm.ShowDialog();
		if (result == System.Windows.Forms.DialogResult.OK) {

			settings.filters = string.Empty;
			for (int i = 0; i < markers.sourceFileCount; i++) {
				if (!filterItems[i].Checked) {
					settings.filters += StringDecryptor.DecodeString(-1095772324) + Path.GetFileNameWithoutExtension(markers.sourceFiles[i]) + StringDecryptor.DecodeString(-1095771383);
				}
			}

			FileStream fs = new FileStream(dataFolder + StringDecryptor.DecodeString(-1095774396), FileMode.Create, FileAccess.Write);
			XmlSerializer serializer = new XmlSerializer(settings.GetType());
			serializer.Serialize(fs, settings);
			fs.Close();

			if (settings.OnTop) {
				TopMost = true;
				menuItemAlwaysOnTop.Checked = true;
			} else {
				TopMost = false;
				menuItemAlwaysOnTop.Checked = false;
			}
		}

		optionsForm.Dispose();
		optionsForm = null;

		if (cacheInvalid) {
			for (int i = 0; i < 10; i++) {
				if (facetMaps != null && facetMaps[i] != null) {
					facetMaps[i].Dispose();
					facetMaps[i] = null;
				}
				if (File.Exists(dataFolder + StringDecryptor.DecodeString(-1095775158) + i + StringDecryptor.DecodeString(-1095774945))) {
					File.Delete(dataFolder + StringDecryptor.DecodeString(-1095775158) + i + StringDecryptor.DecodeString(-1095774945));
				}
				cacheWarningShown = true;
			}
			Close();
		}
	}

	/// <summary>
	/// ShowCoors 0, 1 and 2 pair with these three items; MainFormLoad uses the same pairing to
	/// restore the checks.
	/// </summary>
	void CoordsHexToolStripMenuItemClick(object sender, EventArgs e)
	{
		settings.ShowCoors = 0;
		coordsHexToolStripMenuItem.Checked = true;
		coordsDecimalToolStripMenuItem.Checked = false;
		coordsTraditionalToolStripMenuItem.Checked = false;
	}

	void CoordsDecimalToolStripMenuItemClick(object sender, EventArgs e)
	{
		settings.ShowCoors = 1;
		coordsHexToolStripMenuItem.Checked = false;
		coordsDecimalToolStripMenuItem.Checked = true;
		coordsTraditionalToolStripMenuItem.Checked = false;
	}

	void CoordsTraditionalToolStripMenuItemClick(object sender, EventArgs e)
	{
		settings.ShowCoors = 2;
		coordsHexToolStripMenuItem.Checked = false;
		coordsDecimalToolStripMenuItem.Checked = false;
		coordsTraditionalToolStripMenuItem.Checked = true;
	}

	void MenuItemExitClick(object sender, EventArgs e)
	{
		Close();
	}

	void SubmenuHelpAboutClick(object sender, EventArgs e)
	{
		Form aboutDialog = new AboutDialog();
		DialogResult result = aboutDialog.ShowDialog();
		aboutDialog.Dispose();
	}

	/// <summary>
	/// Same step table as the mouse wheel zoom-in.
	/// </summary>
	void MenuItemZoomInClick(object sender, EventArgs e)
	{
		if (settings.Zoom < 0.25f) settings.Zoom = 0.25f;
		else if (settings.Zoom < 1) settings.Zoom += 0.25f;
		else if (settings.Zoom < 2) settings.Zoom += 0.50f;
		else settings.Zoom += 2;
		if (settings.Zoom > 8f) settings.Zoom = 8f;
		update = DateTime.Now;
		immediateRefresh = true;
	}

	/// <summary>
	/// Same step table as the mouse wheel zoom-out.
	/// </summary>
	void MenuItemZoomOutClick(object sender, EventArgs e)
	{
		if (settings.Zoom == 0.25f) settings.Zoom = 0.125f;
		else if (settings.Zoom <= 1) settings.Zoom -= 0.25f;
		else if (settings.Zoom <= 2) settings.Zoom -= 0.50f;
		else settings.Zoom -= 2;
		if (settings.Zoom < 0.125f) settings.Zoom = 0.125f;
		update = DateTime.Now;
		immediateRefresh = true;
	}

	/// <summary>
	/// Only moves the check mark in the facet menu; cmapf is set by the callers.
	/// </summary>
	void FacetSelect(int facet)
	{
		for (int i = 0; i < 10; i++) {
			if (facets[i].ID == -1) continue;
			menuFacets[i].Checked = false;
			if (facet == i)
				menuFacets[i].Checked = true;
		}
	}

	/// <summary>
	/// Walks sourceFiles.Length entries and skips empty names, toggling the menu check and the
	/// visibility flag at the same index.
	/// </summary>
	void FilterMenuItemClicked(object sender, EventArgs e)
	{
		ToolStripMenuItem item = (ToolStripMenuItem)sender;
		for (int i = 0; i < markers.sourceFiles.Length; i++) {
			if (markers.sourceFiles[i].Length < 1) continue;
			if (filterItems[i] == item) {
				filterItems[i].Checked = !filterItems[i].Checked;
				fShowObj[i] = !fShowObj[i];
				immediateRefresh = true;
			}
		}
	}

	/// <summary>
	/// Tilt changes Form_coord_transform, so drawing and mouse mapping both rotate.
	/// </summary>
	void RotateMapToolStripMenuItemClick(object sender, EventArgs e)
	{
		bool val = rotateMapToolStripMenuItem.Checked;
		rotateMapToolStripMenuItem.Checked = !val;
		settings.Tilt = !val;
		immediateRefresh = true;
	}

	/// <summary>
	/// Passes its values through WaypointDialog's static fields: the hover point for a new marker,
	/// with pointindex -1, or the hovered marker's data and index for editing.
	/// </summary>
	void BtnAddPointClick(object sender, EventArgs e)
	{
		WaypointDialog.pointF = cmapf;
		WaypointDialog.pointx = hoverX;
		WaypointDialog.pointy = hoverY;
		WaypointDialog.pointcat = 0;
		WaypointDialog.pointdesc = string.Empty;
		WaypointDialog.pointTown = false;
		WaypointDialog.pointindex = -1;
		if (hoverMarker) {
			WaypointDialog.pointF = markers.objects[hoverMarkerIndex].facet;
			WaypointDialog.pointx = markers.objects[hoverMarkerIndex].x;
			WaypointDialog.pointy = markers.objects[hoverMarkerIndex].y;
			WaypointDialog.pointcat = markers.objects[hoverMarkerIndex].category;
			WaypointDialog.pointdesc = markers.objects[hoverMarkerIndex].desc;
			WaypointDialog.pointTown = markers.objects[hoverMarkerIndex].town;
			WaypointDialog.pointindex = hoverMarkerIndex;
		}
		WaypointDialog newpoint = new WaypointDialog();
		newpoint.ShowDialog();
		newpoint.Dispose();
		newpoint = null;
		immediateRefresh = true;
	}

	/// <summary>
	/// Clearing showpos stops the idle handler's per-tick repaint once the cursor leaves.
	/// </summary>
	void MainFormMouseLeave(object sender, System.EventArgs e)
	{
		immediateRefresh = true;
		showpos = false;
	}

	/// <summary>
	/// The dialog gets the current center and facet through static fields, and only the X and Y are
	/// read back after it is accepted.
	/// </summary>
	void MenuItemGoToClick(object sender, EventArgs e)
	{
		GoToDialog.gotoX = (int)cmapx;
		GoToDialog.gotoY = (int)cmapy;
		GoToDialog.gotoF = cmapf;
		GoToDialog dialog = new GoToDialog();
		dialog.ShowDialog();
		if (GoToDialog.accepted) {
			cmapx = GoToDialog.gotoX;
			cmapy = GoToDialog.gotoY;
			immediateRefresh = true;
		}
		dialog.Dispose();
		dialog = null;
	}

	/// <summary>
	/// Toggles the ClientLink session; logging out or a failed login clears slots 1 to 39 and
	/// resets the menu text.
	/// </summary>
	void MenuItemAttachClick(object sender, EventArgs e)
	{
		if (attach) {
			ClientLink.Logout();
			for (int i = 1; i < 40; i++) {
				clients[i].Facet = clients[i].X = clients[i].Y = 0;
				clients[i].Name = string.Empty;
			}
			menuItemAttach.Text = StringDecryptor.DecodeString(-1095775766);
			attach = false;
			immediateRefresh = true;
			return;
		}
		attach = ClientLink.Login();
		if (attach) {
			clients[activeClientIndex].Name = settings.UserName;
			menuItemAttach.Text = StringDecryptor.DecodeString(-1095777577);
		} else {
			ClientLink.Logout();
			menuItemAttach.Text = StringDecryptor.DecodeString(-1095775766);
			for (int i = 1; i < 40; i++) {
				clients[i].Facet = clients[i].X = clients[i].Y = 0;
				clients[i].Name = string.Empty;
			}
			attach = false;
		}
		immediateRefresh = true;
	}

	void SubmenuShowOnlyTownsClick(object sender, EventArgs e)
	{
		submenuShowOnlyTowns.Checked = !submenuShowOnlyTowns.Checked;
	}

	/// <summary>
	/// Recenters on the local player's last known position and facet.
	/// </summary>
	void XClientCoordClick(object sender, EventArgs e)
	{
		cmapx = clients[activeClientIndex].X;
		cmapy = clients[activeClientIndex].Y;
		cmapf = clients[activeClientIndex].Facet;
		FacetSelect(cmapf);
		immediateRefresh = true;
	}

	/// <summary>
	/// The first click marks the point under the cursor on the current facet; the next click clears
	/// all four mark fields back to -1.
	/// </summary>
	void SubmenuMarkPointClick(object sender, EventArgs e)
	{
		if (markX != -1) {
			markX = markY = markF = markIndex = -1;
			submenuMarkPoint.Text = StringDecryptor.DecodeString(-1095775898);
		} else {
			markX = hoverX;
			markY = hoverY;
			markF = cmapf;
			markIndex = -1;
			submenuMarkPoint.Text = StringDecryptor.DecodeString(-1095777594);
		}
		immediateRefresh = true;
	}

	/// <summary>
	/// A result facet of -1 means nothing was picked; otherwise the view moves to the result, and
	/// the point is also marked when the dialog asks for it.
	/// </summary>
	void MenuItemFindClick(object sender, EventArgs e)
	{
		FindDialog dialog = new FindDialog();
		dialog.resultF = cmapf;
		if (dialog.ShowDialog() == DialogResult.OK && dialog.resultF != -1) {
			if (dialog.markResult) {
				markX = dialog.resultX;
				markY = dialog.resultY;
				markF = dialog.resultF;
				markIndex = dialog.resultIndex;
				submenuMarkPoint.Text = StringDecryptor.DecodeString(-1095777594);
			}
			cmapx = dialog.resultX;
			cmapy = dialog.resultY;
			cmapf = dialog.resultF;
		}
		dialog.Dispose();
		dialog = null;
	}
}
