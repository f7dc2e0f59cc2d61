/*
 * Builds a pair of poles from two pole-node names. Each subclass decides their order in SortPair,
 * which runs during construction.
 */
using RestIntegration;
using System;

internal abstract class Connection
{
    public Tuple<Pole, Pole> pair;

    public Connection(string node_first, string node_second)
    {
        pair = new Tuple<Pole, Pole>(
            new Pole(UserData.GetNode(NodeType.Pole, node_first)),
            new Pole(UserData.GetNode(NodeType.Pole, node_second))
        );

        SortPair();
    }

    protected abstract void SortPair();
}
