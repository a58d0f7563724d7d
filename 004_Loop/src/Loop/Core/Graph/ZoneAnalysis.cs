/*
 * Holds the result of analysing zones in a node graph: one ZoneInfo per zone, the zone each node
 * belongs to, a topological order of nodes, whether a cycle was found, and errors not tied to a
 * single zone. Its setters are internal, so only code in this assembly can fill it.
 */
using System;
using System.Collections.Generic;

namespace Loop.Core.Graph;

public sealed class ZoneAnalysis {
    private readonly ZoneInfo[] zones;

    private readonly int[] nodeZone;

    private bool hasCycle;

    private int[] topologicalOrder = Array.Empty<int>();
    private readonly List<ZoneError> globalErrors = new List<ZoneError>();

    internal ZoneAnalysis(int nodeCount, int zoneCount) {
        nodeZone = new int[nodeCount];
        // Every node starts at -1 until it is assigned a zone.
        for (int i = 0; i < nodeCount; i++)
            nodeZone[i] = -1;

        zones = new ZoneInfo[zoneCount];
    }

    public ZoneInfo[] Zones => zones;
    public int[] NodeZone => nodeZone;
    public int[] TopologicalOrder {
        get => topologicalOrder;
        internal set => topologicalOrder = value;
    }
    public bool HasCycle {
        get => hasCycle;
        internal set => hasCycle = value;
    }
    public List<ZoneError> GlobalErrors => globalErrors;
}
