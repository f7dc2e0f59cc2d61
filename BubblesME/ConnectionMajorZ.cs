/// <summary>
/// Orders the pole pair by descending world z, swapping when the first pole lies at smaller z.
/// </summary>
internal class ConnectionMajorZ : Connection {
    public ConnectionMajorZ(string node_first, string node_second) : base(node_first, node_second) { }

    protected override void SortPair()
    {
        if (pair.Item1.Position.z < pair.Item2.Position.z)
        {
            pair = new System.Tuple<Pole, Pole>(pair.Item2, pair.Item1);
        }
    }
}
