using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class DialogTests
{
    static T Get<T>(Form f, string name) where T : Control
    {
        return (T)f.Controls.Find(name, true)[0];
    }

    static UOCartographer.Object Reloaded(string desc)
    {
        MainForm.markers.Reset();
        MainForm.markers.LoadData();
        int i = MarkerFixture.IndexOf(desc);
        Assert.True(i >= 0, desc + " not saved");
        return MainForm.markers.objects[i];
    }

    static void Point(int index, int x, int y, int f, int cat, string desc, bool town)
    {
        WaypointDialog.pointindex = index;
        WaypointDialog.pointx = x;
        WaypointDialog.pointy = y;
        WaypointDialog.pointF = f;
        WaypointDialog.pointcat = cat;
        WaypointDialog.pointdesc = desc;
        WaypointDialog.pointTown = town;
    }

    [Fact]
    public void WaypointAddsNewMarkerToChosenFileSortedAndSaved()
    {
        MarkerStore m = MarkerFixture.Load();
        int count = m.objectCount;
        int extra = m.FindSourceFileIndex("Extra");
        string categories = Path.Combine(MarkerFixture.WorkDir, "Categories.txt");
        string[] before = File.ReadAllLines(categories);
        Point(-1, 700, 20, 0, 0, string.Empty, false);
        using (WaypointDialog d = new WaypointDialog())
        {
            d.Show();
            ComboBox files = Get<ComboBox>(d, "file");
            Assert.DoesNotContain(categories, files.Items.Cast<string>());
            Get<ComboBox>(d, "category").SelectedIndex = m.FindCategoryIndex("Shrine");
            Get<TextBox>(d, "desc").Text = "New Well";
            Get<CheckBox>(d, "town").Checked = true;
            files.SelectedItem = m.sourceFiles[extra];
            Get<Button>(d, "OK").PerformClick();
        }
        Assert.Equal(before, File.ReadAllLines(categories));
        Assert.Equal(count + 1, m.objectCount);
        // DrawMarkers stops at the first marker below the view, so the new one must be sorted in.
        Assert.Equal("New Well", m.objects[0].desc);
        Assert.Equal(extra, m.objects[0].fileid);

        UOCartographer.Object o = Reloaded("New Well");
        Assert.Equal(new[] { 700, 20, 0, 3 }, new[] { o.x, o.y, o.facet, o.category });
        Assert.True(o.town);
        Assert.Equal(Path.Combine(MarkerFixture.DataDir, "Extra.txt"), o.file);
    }

    [Fact]
    public void WaypointEditsMarkerInPlaceAndSaves()
    {
        MarkerStore m = MarkerFixture.Load();
        int count = m.objectCount;
        int i = MarkerFixture.IndexOf("Bat Cave");
        Point(i, 120, 50, 0, m.objects[i].category, "Bat Cave", false);
        using (WaypointDialog d = new WaypointDialog())
        {
            d.Show();
            Assert.False(Get<ComboBox>(d, "file").Visible);
            Get<TextBox>(d, "desc").Text = "Bat Cave Deep";
            Get<ComboBox>(d, "category").SelectedIndex = 2;
            Get<Button>(d, "OK").PerformClick();
        }
        Assert.Equal(count, m.objectCount);
        Assert.Equal(-1, MarkerFixture.IndexOf("Bat Cave"));
        UOCartographer.Object o = Reloaded("Bat Cave Deep");
        Assert.Equal(new[] { 120, 50, 0, 2 }, new[] { o.x, o.y, o.facet, o.category });
        Assert.Equal(Path.Combine(MarkerFixture.WorkDir, "Harbour.txt"), o.file);
    }

    static FindDialog Find(int facet, string text, bool choose)
    {
        FindDialog d = new FindDialog();
        d.resultF = facet;
        d.Show();
        Get<TextBox>(d, "search").Text = text;
        if (choose)
            Get<ListBox>(d, "results").SelectedIndex = 0;
        Get<CheckBox>(d, "mark").Checked = true;
        Get<Button>(d, "OK").PerformClick();
        return d;
    }

    [Fact]
    public void FindGivesMarkerByPartOfDescriptionInAnyCaseOrMinusOne()
    {
        MarkerFixture.Load();
        using (FindDialog d = Find(0, "mINE ent", true))
        {
            Assert.Equal(DialogResult.OK, d.DialogResult);
            Assert.Single(Get<ListBox>(d, "results").Items);
            Assert.Equal(new[] { 100, 50, 1, MarkerFixture.IndexOf("Old Mine Entrance") }, new[] { d.resultX, d.resultY, d.resultF, d.resultIndex });
            Assert.True(d.markResult);
        }
        using (FindDialog d = Find(0, "harbour", false))
        {
            Assert.Equal(DialogResult.OK, d.DialogResult);
            Assert.Equal(-1, d.resultF);
        }
    }

    [Theory]
    [InlineData(1, 1)]
    [InlineData(3, 0)]
    public void FindMarkerOnBothFacetsKeepsFacetZeroOrOne(int current, int expected)
    {
        MarkerFixture.Load();
        MainForm.markers.objects[MarkerFixture.IndexOf("Quiet Shrine")].facet = -1;
        using (FindDialog d = Find(current, "quiet", true))
        {
            Assert.Equal(expected, d.resultF);
        }
    }
}
