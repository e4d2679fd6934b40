using System;
using System.Drawing;
using System.IO;

/// <summary>
/// Writes a Categories.txt and two marker files into a new temporary working directory and data
/// folder, then loads them through MainForm.markers as MainForm's constructor does.
/// </summary>
internal static class MarkerFixture
{
    internal static string WorkDir;
    internal static string DataDir;

    internal static MarkerStore Load()
    {
        WorkDir = Path.Combine(Path.GetTempPath(), "uoc-" + Guid.NewGuid().ToString("N"));
        DataDir = Path.Combine(WorkDir, "data");
        Directory.CreateDirectory(DataDir);
        File.WriteAllLines(Path.Combine(WorkDir, "Categories.txt"), new[] { "unknown", "Town", "Dungeon", "Shrine" });
        File.WriteAllLines(Path.Combine(WorkDir, "Harbour.txt"), new[] {
            "Description\tX Loc\tY Loc\tZ Loc",
            "+Town\t300 , 40 , 1 \tNorth Harbour",
            "Dungeon\t100 , 50 , 2 \tOld Mine Entrance",
            "Cave\t120 , 50 , 1 \tBat Cave",
        });
        File.WriteAllLines(Path.Combine(DataDir, "Extra.txt"), new[] {
            "Description\tX Loc\tY Loc\tZ Loc",
            "Shrine\t100 , 50 , 2 \tSecond Marker At The Mine",
            "Shrine\t10 , 60 , 1 \tQuiet Shrine",
        });
        Environment.CurrentDirectory = WorkDir;
        MainForm.dataFolder = DataDir;
        // LoadGFX loads the tile sheet before the markers; BuildMarkerIcons cuts the icons from it.
        MainForm.tileSheet = new Bitmap(128, 32);
        MainForm.markers = new MarkerStore();
        MainForm.markers.Reset();
        MainForm.markers.LoadData();
        return MainForm.markers;
    }

    internal static int IndexOf(string desc)
    {
        return Array.FindIndex(MainForm.markers.objects, 0, MainForm.markers.objectCount, o => o.desc == desc);
    }
}
