/*
 * An immutable directed link between two node indices. Its text form is the source and the target
 * joined by a separator from the string table.
 */
using App.Resources;

namespace Loop.Core.Graph;

public readonly struct Edge {
    private readonly int src;
    private readonly int dst;

    public Edge(int from, int to) {
        src = from; dst = to;
    }

    public int From => src;
    public int To => dst;

    public override string ToString() => $"{From}{StringTable.LoadString120()}{To}";
}
