namespace UOCartographer
{
    /// <summary>
    /// One map marker as read from a marker file; facet is 0-based, -1 meaning facets 0 and 1.
    /// </summary>
    internal struct Object
    {
        public int x;
        public int y;
        public int facet;
        public int fileid;
        public int category;
        public string file;
        public string desc;
        public bool town;
    }
}
