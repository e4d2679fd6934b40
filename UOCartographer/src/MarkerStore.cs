/*
 * Keeps map markers parsed from tab-separated text files in the working directory and the data
 * folder, with category names read from Categories.txt. Reset must run before LoadData; it
 * allocates 8192 marker slots and 64 source-file names. LoadData reads the categories, parses each
 * .txt file, removes markers that share the same x, y and facet, and sorts the markers by y and
 * then x. Slots that are unused or removed hold 999999 coordinates and an empty file name.
 * CompactObjects shifts the later markers down over such a slot. SaveObjects rewrites each
 * referenced file in its original line format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;

internal sealed class MarkerStore
{
    /// <summary>
    /// Only the first objectCount entries are live. Because spare slots carry y = 999999, sorting
    /// the whole array places them after realistic coordinates.
    /// </summary>
    internal UOCartographer.Object[] objects;
    internal int objectCount;
    /// <summary>
    /// A marker's category field is an index into this array, in the order the lines appear in
    /// Categories.txt.
    /// </summary>
    internal string[] categoryNames = new string[256];
    internal int categoryCount;
    internal int spareCount;
    internal int spareIndex;
    /// <summary>
    /// A marker's fileid is an index into this list; each path appears in it once.
    /// </summary>
    internal string[] sourceFiles;
    internal int sourceFileCount;
    internal int firstVisible;
    internal int lastVisible;

    internal void Reset()
    {
        this.objectCount = 0;
        this.objects = new UOCartographer.Object[8192];
        this.categoryCount = 0;
        for (int i = 0; i < 8192; i++)
        {
            this.objects[i].x = 999999;
            this.objects[i].y = 999999;
            this.objects[i].facet = 999999;
            this.objects[i].file = String.Empty;
            this.objects[i].fileid = -1;
        }
        this.sourceFiles = new string[64];
        this.sourceFileCount = 0;
        for (int i = 0; i < 64; i++)
        {
            this.sourceFiles[i] = String.Empty;
        }
    }

    /// <summary>
    /// Files are parsed from the working directory first, then from the data folder. A path already
    /// in sourceFiles keeps its existing index.
    /// </summary>
    internal void LoadData()
    {
        StreamReader file = new StreamReader("Categories.txt");
        string line = file.ReadLine();
        while (line != null)
        {
            this.categoryNames[this.categoryCount] = line;
            this.categoryCount += 1;
            line = file.ReadLine();
        }
        file.Close();
        MainForm.BuildMarkerIcons(categoryCount);

        DirectoryInfo directory = new DirectoryInfo(".");
        FileInfo[] fis = directory.GetFiles("*.txt");
        for (int i = 0; i < fis.Length; i++)
        {
            if (File.Exists(fis[i].FullName))
            {
                ParseMapFile(fis[i].FullName);
            }
        }
        directory = new DirectoryInfo(MainForm.dataFolder);
        fis = directory.GetFiles("*.txt");
        for (int i = 0; i < fis.Length; i++)
        {
            if (File.Exists(fis[i].FullName))
            {
                ParseMapFile(fis[i].FullName);
            }
        }

        // Each RemoveDuplicates call removes at most one marker, so the loop repeats until a call
        // finds nothing, pumping UI messages between passes.
        while (RemoveDuplicates() > 0)
        {
            Application.DoEvents();
        }
        Array.Sort(objects, new LocationComparer());
    }

    internal void SortObjects()
    {
        Array.Sort(objects, new LocationComparer());
    }

    /// <summary>
    /// Returns 0 or 1. At the first pair with equal x, y and facet, the later-scanned slot j is
    /// blanked, and CompactObjects then removes it. For example, three markers at one spot need two
    /// passes that return 1 and a third that returns 0.
    /// </summary>
    internal int RemoveDuplicates()
    {
        int i, j;
        int retVal = 0;
        bool changed = false;

        for (i = 0; i < objectCount; i++)
        {
            for (j = 0; j < objectCount; j++)
            {
                if (i == j)
                    continue;
                if (objects[i].x != objects[j].x)
                    continue;
                if (objects[i].y != objects[j].y)
                    continue;
                if (objects[i].facet != objects[j].facet)
                    continue;

                objects[j].x = 999999;
                objects[j].y = 999999;
                objects[j].facet = 999999;
                objects[j].file = String.Empty;
                objects[j].fileid = -1;
                retVal += 1;
                changed = true;
                break;
            }
            if (changed)
                break;
        }
        CompactObjects();
        return retVal;
    }

    internal void ParseMapFile(string fileName)
    {

        // Reuses the index of a path already registered; otherwise the path is appended.
        int tFile = -1;
        int i = 0;
        for (; i < sourceFileCount; i++)
        {
            if (this.sourceFiles[i] == null)
            {
                continue;
            }
            if (this.sourceFiles[i] == fileName)
            {
                tFile = i;
            }
        }
        if (tFile == -1)
        {
            this.sourceFiles[this.sourceFileCount] = fileName;
            tFile = this.sourceFileCount;
            this.sourceFileCount += 1;
        }

        // Groups: an optional leading '+' marks a town, then the category, a tab, x , y , facet
        // separated by " , ", a space and a tab, then the description.
        Regex re = new Regex(@"([+])?(.*)\t([0-9]+)[ ][,][ ]([0-9]+)[ ][,][ ]([0-9]+)[ ]\t(.*)$");
        StreamReader file = new StreamReader(fileName);
        string line = file.ReadLine();
        // Reads a second time, so the first line of each file is skipped as a header.
        line = file.ReadLine();
        string tValue;

        while (line != null)
        {
            for (Match m = re.Match(line); m.Success; m = m.NextMatch())
            {
                if (m.Groups.Count != 7)
                {
                    MessageBox.Show("Invalid line -\n" + fileName + "\n" + line, "DEBUG");
                    file.Close();
                    return;
                }
                this.objects[this.objectCount].file = fileName;
                this.objects[this.objectCount].fileid = tFile;
                this.objects[this.objectCount].town = false;
                tValue = m.Groups[1].Value;
                if (tValue == "+")
                {
                    this.objects[this.objectCount].town = true;
                }
                tValue = m.Groups[2].Value;
                // Entries whose category text starts with "New Hut" are dropped entirely.
                if (!tValue.StartsWith("New Hut"))
                {
                    this.objects[this.objectCount].category = FindCategoryIndex(tValue);
                    if (this.objects[this.objectCount].category == -1)
                    {
                        tValue = "unknown";
                        this.objects[this.objectCount].category = FindCategoryIndex(tValue);
                    }
                    tValue = m.Groups[3].Value;
                    this.objects[this.objectCount].x = System.Convert.ToInt32(tValue);
                    tValue = m.Groups[4].Value;
                    this.objects[this.objectCount].y = System.Convert.ToInt32(tValue);
                    tValue = m.Groups[5].Value;
                    // Files number facets from 1, but markers store them from 0; SaveObjects adds
                    // the 1 back.
                    this.objects[this.objectCount].facet = System.Convert.ToInt32(tValue) - 1;
                    tValue = m.Groups[6].Value;
                    this.objects[this.objectCount].desc = tValue;
                    this.objectCount += 1;
                }
            }
            line = file.ReadLine();
        }
        file.Close();
        return;
    }
    /// <summary>
    /// Compares names case-insensitively, and also compares with spaces removed from the input. For
    /// example, "Moon Gate" matches a category line "moongate". theCat is rewritten inside the
    /// loop, so later iterations compare only the space-free form.
    /// </summary>
    internal int FindCategoryIndex(string theCat)
    {
        int theID = 0;
        for (; theID < this.categoryCount; theID++)
        {
            string tMe = theCat.ToLower();
            if (tMe == this.categoryNames[theID].ToLower())
            {
                return theID;
            }
            theCat = theCat.Replace(" ", String.Empty);
            if (theCat.ToLower() == this.categoryNames[theID].ToLower())
            {
                return theID;
            }
        }
        return -1;
    }

    /// <summary>
    /// Null file names are first treated as empty. The first slot with an empty file is then
    /// removed by shifting every later marker down one place, and the freed last slot is reset.
    /// Returns whether a slot was removed; at most one is removed per call.
    /// </summary>
    internal bool CompactObjects()
    {
        int i, j;
        bool gotAny = false;
        for (i = 0; i < objectCount; i++)
        {
            if (objects[i].file == null)
            {
                objects[i].file = String.Empty;
            }
        }
        for (i = 0; i < objectCount; i++)
        {
            if (objects[i].file.Length < 1)
            {
                for (j = i; j < objectCount - 1; j++)
                {
                    objects[j].category = objects[j + 1].category;
                    objects[j].desc = objects[j + 1].desc;
                    objects[j].facet = objects[j + 1].facet;
                    objects[j].file = objects[j + 1].file;
                    objects[j].town = objects[j + 1].town;
                    objects[j].x = objects[j + 1].x;
                    objects[j].y = objects[j + 1].y;
                    objects[j].fileid = objects[j + 1].fileid;
                }
                objects[objectCount - 1].x = 999999;
                objects[objectCount - 1].y = 999999;
                objects[objectCount - 1].facet = 999999;
                objects[objectCount - 1].file = String.Empty;
                objects[objectCount - 1].fileid = -1;
                gotAny = true;
                objectCount -= 1;
                break;
            }
        }
        return gotAny;
    }
    /// <summary>
    /// Returns the first registered path that contains id as a substring, so a short id can match
    /// more than one path.
    /// </summary>
    internal int FindSourceFileIndex(string id)
    {
        for (int i = 0; i < sourceFileCount; i++)
        {
            string tVal = sourceFiles[i];
            if (tVal.Contains(id))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The first pass copies each referenced file to .bak and deletes the original. When a file is
    /// referenced again, the original is already gone, so its backup is not overwritten. The second
    /// pass appends each marker's line to its file.
    /// </summary>
    internal void SaveObjects()
    {
        int i;
        for (i = 0; i < objectCount; i++)
        {
            if (objects[i].file == null)
                continue;
            if (objects[i].file.Length < 1)
                continue;
            if (File.Exists(objects[i].file))
            {
                if (File.Exists(objects[i].file + ".bak"))
                {
                    File.Delete(objects[i].file + ".bak");
                }
                File.Copy(objects[i].file, objects[i].file + ".bak");
                File.Delete(objects[i].file);
            }
        }

       for (i = 0; i < objectCount; i++)
        {
            if (objects[i].file == null)
                continue;
            if (objects[i].file.Length < 1)
                continue;
            string tLine = String.Empty;
            if (objects[i].town)
            {
                tLine = "+";
            }
            tLine += categoryNames[objects[i].category];
            tLine += "\t" + objects[i].x + " , " + objects[i].y;
            tLine += " , " + (objects[i].facet + 1);
            tLine += " \t" + objects[i].desc;
 
            // The first marker written to a file recreates it with a header line, which
            // ParseMapFile skips when reading.
            if (!File.Exists(objects[i].file))
            {
                StreamWriter final = File.AppendText(objects[i].file);
                final.WriteLine("Description	X Loc	Y Loc	Z Loc");
                final.Close();
            }
            StreamWriter file = File.AppendText(objects[i].file);
            file.WriteLine(tLine);
            file.Close();
        }
    }

    /// <summary>
    /// Orders markers by y, then by x. Facet is ignored, so markers at the same x and y on
    /// different facets compare as equal.
    /// </summary>
    internal sealed class LocationComparer : IComparer<UOCartographer.Object>
    {

        public int Compare(UOCartographer.Object o1, UOCartographer.Object o2)
        {
            if (o1.y < o2.y)
            {
                return -1;
            }
            if (o1.y > o2.y)
            {
                return 1;
            }
            if (o1.x < o2.x)
            {
                return -1;
            }
            if (o1.x > o2.x)
            {
                return 1;
            }
            return 0;
        }
    }
}
