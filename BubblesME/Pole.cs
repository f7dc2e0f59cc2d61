/*
 * Wraps a node model as a pole whose name and position are read live from the node's synced
 * object. Equality and hashing use only the name, so poles with equal names match.
 */
using RestIntegration;
using UnityEngine;

internal class Pole
{
    private NodeModel underlying;

    public Pole(NodeModel model)
    {
        this.underlying = model;
    }

    public string Name
    {
        get { return underlying.NodeSync.name; }
    }

    public Vector3 Position
    {
        get { return underlying.NodeSync.transform.position; }
    }

    public override int GetHashCode()
    {
        return this.Name.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        Pole other = obj as Pole;
        if (other == null)
            return false;

        return other.Name == this.Name;
    }
}
