/*
 * An immutable pair of node indices, the input and the output that bound one zone, which ZoneInfo
 * copies when it is built.
 */
namespace Loop.Core.Graph;

public readonly struct ZonePair {
    private readonly int input;
    private readonly int output;

    public ZonePair(int input, int output) {
        this.input = input; this.output = output;
    }

    public int Input => input;
    public int Output => output;
}
