using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Xunit;

public class MarkerStoreTests
{
    static string Cat(UOCartographer.Object o)
    {
        return MainForm.markers.categoryNames[o.category];
    }

    [Fact]
    public void LoadReadsTownCategoryAndFacetAndDropsSecondMarkerAtSamePlace()
    {
        MarkerStore s = MarkerFixture.Load();
        Assert.Equal(new[] { "North Harbour", "Old Mine Entrance", "Bat Cave", "Quiet Shrine" },
            s.objects.Take(s.objectCount).Select(o => o.desc));
        UOCartographer.Object town = s.objects[0], mine = s.objects[1], cave = s.objects[2];
        Assert.Equal(new[] { true, false }, new[] { town.town, mine.town });
        Assert.Equal(new[] { "Town", "Dungeon", "unknown" }, new[] { Cat(town), Cat(mine), Cat(cave) });
        Assert.Equal(new[] { 0, 1, 0 }, new[] { town.facet, mine.facet, cave.facet });
    }

    [Fact]
    public void SaveKeepsBackupAndReloadGivesEditBackSortedByYThenX()
    {
        MarkerStore s = MarkerFixture.Load();
        string harbour = Path.Combine(MarkerFixture.WorkDir, "Harbour.txt");
        int i = MarkerFixture.IndexOf("Bat Cave");
        s.objects[i].x = 50;
        s.objects[i].y = 40;
        s.SaveObjects();

        Assert.Contains("Cave\t120 , 50 , 1 \tBat Cave", File.ReadAllLines(harbour + ".bak"));
        Assert.Equal("Description\tX Loc\tY Loc\tZ Loc", File.ReadAllLines(harbour)[0]);
        Assert.Equal("Description\tX Loc\tY Loc\tZ Loc", File.ReadAllLines(Path.Combine(MarkerFixture.DataDir, "Extra.txt"))[0]);

        s.Reset();
        s.LoadData();
        Assert.Equal(new[] { "Bat Cave", "North Harbour", "Old Mine Entrance", "Quiet Shrine" },
            s.objects.Take(s.objectCount).Select(o => o.desc));
        UOCartographer.Object cave = s.objects[0], town = s.objects[1], mine = s.objects[2];
        Assert.Equal(new[] { 50, 40 }, new[] { cave.x, cave.y });
        Assert.Equal(new[] { true, false }, new[] { town.town, mine.town });
        Assert.Equal(new[] { "Town", "Dungeon", "Shrine" }, new[] { Cat(town), Cat(mine), Cat(s.objects[3]) });
        Assert.Equal(1, mine.facet);
    }

    [Fact]
    public void ShowOnlyTownsDrawsTownMarkersAlone()
    {
        MarkerStore s = MarkerFixture.Load();
        MainForm form = (MainForm)FormatterServices.GetUninitializedObject(typeof(MainForm));
        System.GC.SuppressFinalize(form);
        void Set(string name, object value) => typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, value);
        Set("submenuShowOnlyTowns", new ToolStripMenuItem { Checked = true });
        Set("fShowObj", Enumerable.Repeat(true, 64).ToArray());
        MainForm.settings = new Options { Zoom = 1 };
        MainForm.markerIcons = s.categoryNames.Select(n => new Bitmap(31, 31)).ToArray();
        // With no client area the view holds only the tile at its centre, here each marker's in turn.
        int FirstDrawnAt(UOCartographer.Object o)
        {
            Set("cmapx", (float)o.x);
            Set("cmapy", (float)o.y);
            object[] args = { Graphics.FromImage(new Bitmap(8, 8)) };
            typeof(MainForm).GetMethod("DrawMarkers", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
            return s.firstVisible;
        }
        Assert.Equal(new[] { 0, 999999 }, new[] { FirstDrawnAt(s.objects[0]), FirstDrawnAt(s.objects[2]) });
    }
}
