/*
 * Collects logged pole-to-pole wall connections and merges chains of them into longer wall
 * segments. Connections are kept in two pairs of dictionaries, one pair per axis group. In each
 * pair, the Major dictionary maps a pair's first pole to its second and the Minor dictionary holds
 * the reverse link. The public FindWallSegment drains these dictionaries: each call follows a
 * chain forward through Major and backward through Minor, reports the two outermost poles when the
 * chain spans more than one connection, and removes the poles it visited.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class Connections
{
    /// <summary>
    /// Forward links for pairs logged in the X branch; a pole keeps at most one outgoing link
    /// because TryAdd rejects a duplicate key.
    /// </summary>
    private Dictionary<Pole, Pole> connectionsMajorX = new Dictionary<Pole, Pole>();
    private Dictionary<Pole, Pole> connectionsMinorX = new Dictionary<Pole, Pole>();

    private Dictionary<Pole, Pole> connectionsMajorZ = new Dictionary<Pole, Pole>();
    private Dictionary<Pole, Pole> connectionsMinorZ = new Dictionary<Pole, Pole>();


    /// <summary>
    /// Returns true only when both the forward and the reverse link are new; the &amp;= still runs
    /// the second TryAdd when the first one fails, so the reverse link can be added even if the
    /// forward one already existed.
    /// </summary>
    public bool LogConnection(string poleName1, string poleName2, Vector2 outsideNormal)
    {
        bool result;
        // Normals for which IsVectorMajX is true are stored in the Z dictionaries, all others in
        // the X dictionaries.
        if (outsideNormal.IsVectorMajX())
        {
            ConnectionMajorZ connectionMajorZ = new ConnectionMajorZ(poleName1, poleName2);
            result = connectionsMajorZ.TryAdd(connectionMajorZ.pair.Item1, connectionMajorZ.pair.Item2);
            result &= connectionsMinorZ.TryAdd(connectionMajorZ.pair.Item2, connectionMajorZ.pair.Item1);
        }
        else
        {
            ConnectionMajorX connectionMajorX = new ConnectionMajorX(poleName1, poleName2);
            result = connectionsMajorX.TryAdd(connectionMajorX.pair.Item1, connectionMajorX.pair.Item2);
            result &= connectionsMinorX.TryAdd(connectionMajorX.pair.Item2, connectionMajorX.pair.Item1);
        }
        return result;
    }

    /// <summary>
    /// Follows links from next until it reaches a pole that is not a key, returning every pole
    /// visited in order, including that last one; with A-&gt;B and B-&gt;C, starting at A yields
    /// [A, B, C]. A start pole with no link logs a warning and yields just [next].
    /// </summary>
    private List<Pole> GetEndOfWallSegment(Pole next, Dictionary<Pole, Pole> connections)
    {
        if (!connections.ContainsKey(next))
        {
            UnityEngine.Debug.LogWarning("Warning: Bad extrusion data!!!");
            return new List<Pole> { next };
        }

        if (connections.ContainsKey(connections[next]))
        {
            var retVal = new List<Pole>() { next };
            retVal.AddRange(GetEndOfWallSegment(connections[next], connections));
            return retVal;

        }
        return new List<Pole> { next, connections[next] };
    }

    private static void RemovePolesFromList(Dictionary<Pole, Pole> connections, List<Pole> nodes)
    {
        foreach (Pole node in nodes)
        {
            if (connections.ContainsKey(node))
            {
                connections.Remove(node);
            }
        }
    }
    /// <summary>
    /// Looks for a Major entry whose forward chain plus its backward chain holds more than four
    /// poles, that is, more than one connection. Example: Major A-&gt;B, B-&gt;C and Minor B-&gt;A,
    /// C-&gt;B: from A the forward chain is [A,B,C] and the backward chain from B is [B,A], 5 in
    /// total, so result becomes (A, C). A lone link A-&gt;B gives 2 + 2 = 4 and is not reported.
    /// </summary>
    private bool FindWallSegment(ref Tuple<Pole,Pole> result, Dictionary<Pole, Pole> connectionsMajor, Dictionary<Pole, Pole> connectionsMinor)
    {
        bool foundValue = false;
        List<Pole> startOfWallSegment = new List<Pole>();
        List<Pole> endOfWallSegment = new List<Pole>();
        foreach (KeyValuePair<Pole, Pole> pole in connectionsMajor)
        {
            startOfWallSegment = GetEndOfWallSegment(pole.Key, connectionsMajor);
            endOfWallSegment = GetEndOfWallSegment(pole.Value, connectionsMinor);
            if(startOfWallSegment.Count + endOfWallSegment.Count > 4)
            {
                break;
            }
        }
        // Tested again because the loop can also end without break, leaving the lists holding the
        // chains of the last entry examined.
        if (startOfWallSegment.Count + endOfWallSegment.Count > 4)
        {
            foundValue = true;
            result = new Tuple<Pole, Pole>(endOfWallSegment[endOfWallSegment.Count-1], startOfWallSegment[startOfWallSegment.Count-1]);
        }
        // Poles are removed whether or not a segment was found, so each call shrinks
        // connectionsMajor by at least the last key examined; the removal runs after the foreach
        // so the dictionary is not changed while it is being enumerated.
        RemovePolesFromList(connectionsMajor, startOfWallSegment);
        RemovePolesFromList(connectionsMinor, startOfWallSegment);
        RemovePolesFromList(connectionsMajor, endOfWallSegment);
        RemovePolesFromList(connectionsMinor, endOfWallSegment);

        return foundValue;
    }

    /// <summary>
    /// X connections are consumed before Z ones; false means neither group produced a segment on
    /// this call.
    /// </summary>
    public bool FindWallSegment(ref Tuple<Pole, Pole> result)
    {
        if ((connectionsMajorX.Count > 0) && FindWallSegment(ref result, connectionsMajorX, connectionsMinorX))
        {
            return true;
        }
        else if ((connectionsMajorZ.Count > 0) && FindWallSegment(ref result, connectionsMajorZ, connectionsMinorZ))
        {
            return true;
        }
        return false;
    }
}
