using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

/// <summary>
/// Octree colour reduction: the visit pass adds each colour to an 8-level tree, merging the deepest
/// nodes whenever there are more leaves than colours allowed; each leaf becomes one palette entry.
/// </summary>
public sealed class Quantizer : IndexedImageConverter
{
    private int _maxColours;
    private int _leafCount;
    private Node _root = new Node();
    private List<Node>[] _reducible = new List<Node>[8];

    public Quantizer(int maxColours) : base(false)
    {
        _maxColours = maxColours;
        for (int i = 0; i < 8; i++)
        {
            _reducible[i] = new List<Node>();
        }
    }

    protected override unsafe void VisitPixel(PixelValue* pixel)
    {
        Node node = _root;
        for (int level = 0; !node.IsLeaf; level++)
        {
            if (node.Children == null)
            {
                node.Children = new Node[8];
                _reducible[level].Add(node);
            }
            int i = ChildIndex(pixel, level);
            if (node.Children[i] == null)
            {
                node.Children[i] = new Node();
                if (level == 7)
                {
                    node.Children[i].IsLeaf = true;
                    _leafCount++;
                }
            }
            node = node.Children[i];
        }
        node.Red += pixel->Red;
        node.Green += pixel->Green;
        node.Blue += pixel->Blue;
        node.Count++;

        while (_leafCount > _maxColours)
        {
            Reduce();
        }
    }

    protected override ColorPalette BuildPalette(ColorPalette original)
    {
        int index = 0;
        FillPalette(_root, original, ref index);
        return original;
    }

    protected override unsafe byte GetPixelIndex(PixelValue* pixel)
    {
        Node node = _root;
        for (int level = 0; !node.IsLeaf; level++)
        {
            node = node.Children[ChildIndex(pixel, level)];
        }
        return node.Index;
    }

    private static unsafe int ChildIndex(PixelValue* pixel, int level)
    {
        int shift = 7 - level;
        return (pixel->Red >> shift & 1) << 2 | (pixel->Green >> shift & 1) << 1 | (pixel->Blue >> shift & 1);
    }

    // The deepest reducible node has only leaves below it, so merging them makes it a leaf.
    private void Reduce()
    {
        int level = 7;
        while (_reducible[level].Count == 0)
        {
            level--;
        }
        List<Node> nodes = _reducible[level];
        Node node = nodes[nodes.Count - 1];
        nodes.RemoveAt(nodes.Count - 1);

        foreach (Node child in node.Children)
        {
            if (child != null)
            {
                node.Red += child.Red;
                node.Green += child.Green;
                node.Blue += child.Blue;
                node.Count += child.Count;
                _leafCount--;
            }
        }
        node.Children = null;
        node.IsLeaf = true;
        _leafCount++;
    }

    private static void FillPalette(Node node, ColorPalette palette, ref int index)
    {
        if (node.IsLeaf)
        {
            node.Index = (byte)index;
            palette.Entries[index++] = Color.FromArgb((int)(node.Red / node.Count), (int)(node.Green / node.Count), (int)(node.Blue / node.Count));
            return;
        }
        foreach (Node child in node.Children)
        {
            if (child != null)
            {
                FillPalette(child, palette, ref index);
            }
        }
    }

    private sealed class Node
    {
        public bool IsLeaf;
        public byte Index;
        public long Red;
        public long Green;
        public long Blue;
        public int Count;
        public Node[] Children;
    }
}
