/// <summary>
/// One entry of the facet table: its map files and sizes for the classic and EC data. ID -1 marks
/// an unused slot.
/// </summary>
public struct Facet
{
    public int ID;
    public int CLID;
    public int ECID;
    public int CLWidth;
    public int CLHeight;
    public int ECWidth;
    public int ECHeight;
    public string Name;
    public string CLName;
    public string ECDDSName;
}
