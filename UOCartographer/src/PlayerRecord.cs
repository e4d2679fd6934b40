/// <summary>
/// A player's place: slot 0 is this viewer's player, the others come from the server's list.
/// </summary>
internal struct PlayerRecord
{
    public int X;
    public int Y;
    public int Facet;
    public int Z;
    public string Name;
}
