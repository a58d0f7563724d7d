/*
 * Describes one zone bounded by an input node and an output node. It records the zone's index, its
 * place in a tree of zones through parent, depth and children, several lists of node indices, and
 * the errors found for it. The lists are mutable and are filled by other code. A zone counts as
 * valid only while Errors is empty.
 */
using System;
using System.Collections.Generic;

namespace Loop.Core.Graph;

public sealed class ZoneInfo {
    private readonly int index;
    private readonly int inputNode;
    private readonly int outputNode;
    private readonly List<ZoneError> errors = new List<ZoneError>();

    /// <summary>
    /// Stays at -1 until a parent zone is set, so a zone without a parent keeps this value.
    /// </summary>
    private int parent = -1;
    private int depth;

    private readonly List<int> children = new List<int>();
    private readonly List<int> members = new List<int>();
    private readonly List<int> directMembers = new List<int>();
    private readonly List<int> dangling = new List<int>();
    private readonly List<int> borderSources = new List<int>();

    internal ZoneInfo(int index, ZonePair pair) {
        this.index = index;
        inputNode = pair.Input;
        outputNode = pair.Output;
    }

    public int Index => index;
    public int InputNode => inputNode;
    public int OutputNode => outputNode;

    public int Parent {
        get => parent;
        internal set => parent = value;
    }

    public int Depth {
        get => depth;
        internal set => depth = value;
    }

    public List<int> Children => children;
    public List<int> Members => members;
    public List<int> DirectMembers => directMembers;
    public List<int> Dangling => dangling;
    public List<int> BorderSources => borderSources;
    public List<ZoneError> Errors => errors;

    public bool IsValid => errors.Count == 0;
}
