/*
 * An error message that can be tied to a node index. ToString adds the node between two
 * string-table pieces only when the index is zero or more, and the default of -1 leaves the
 * message alone.
 */
using App.Resources;

namespace Loop.Core.Graph;

public sealed class ZoneError {
    private readonly string message;
    private readonly int node;

    public ZoneError(string message, int node = -1) {
        this.message = message; this.node = node;
    }

    public string Message => message;
    public int Node => node;

    public override string ToString() {
        return Node >= 0
            ? $"{Message}{StringTable.LoadString121()}{Node}{StringTable.LoadString122()}"
            : Message;
    }
}
