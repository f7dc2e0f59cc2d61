/// <summary>
/// Orders the pole pair by descending world x, swapping when the first pole lies at smaller x.
/// </summary>
internal class ConnectionMajorX : Connection
{
    public ConnectionMajorX(string node_first, string node_second) : base(node_first, node_second) { }

    protected override void SortPair()
    {
        if (pair.Item1.Position.x < pair.Item2.Position.x)
        {
            pair = new System.Tuple<Pole, Pole>(pair.Item2, pair.Item1);
        }
    }
}
