/*
 * Keeps a per-document analysis of loop zones, meaning the paired LoopInputComponent and
 * LoopOutputComponent and the objects wired between them. HookDocument subscribes once per
 * document: adding or deleting objects clears the cached registry, and each solution start
 * rebuilds it and resets loops whose output has not run. GetZones reuses any cached registry,
 * while GetZonesCached also compares a wiring hash and reanalyzes on mismatch. Analyze indexes
 * active objects as graph nodes with producer→consumer edges, has ZoneAnalyzer work out members,
 * nesting and errors, and wraps the results in ZoneEntry objects. The undo handlers keep a loop's
 * paired components inside the same undo record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using App.Resources;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Loop.Components;

namespace Licensing;

internal static class ZoneCache
{
    /// <summary>
    /// The weak table keeps no document alive; an entry goes away once its document is collected.
    /// </summary>
    private static readonly ConditionalWeakTable<GH_Document, ZoneCacheEntry> Entries = new();

    private sealed class ZoneCacheEntry
    {
        public ZoneRegistry? Zones;
    }

    public static void HookDocument(GH_Document document)
    {
        // An existing entry marks the document as already hooked, which prevents subscribing the
        // handlers twice.
        if (document is null || Entries.TryGetValue(document, out _))
            return;

        Entries.Add(document, new ZoneCacheEntry());
        document.SolutionStart += OnSolutionStart;
        document.ObjectsAdded += (_, _) => Invalidate(document);
        document.ObjectsDeleted += (_, _) => Invalidate(document);
        document.UndoStateChanged += OnUndoStateChanged;
    }

    private static void OnUndoStateChanged(object sender, GH_DocUndoEventArgs args)
    {
        // Reacts only to newly recorded undo records whose name matches one of two string-table
        // entries.
        if (args.Operation != GH_UndoOperation.Record || args.Record is null
            || (args.Record.Name != StringTable.LoadString190() && args.Record.Name != StringTable.LoadString191()))
            return;

        var document = args.Document;
        if (document is null)
            return;

        var selected = document.SelectedObjects();
        var affected = new List<IGH_DocumentObject>();
        foreach (var item in selected)
        {
            // Each selected loop component is mapped to its partner: an input to its output, and
            // an output to its linked input.
            IGH_DocumentObject? root = item switch
            {
                LoopInputComponent input => input.FindOutputComponent(),
                LoopOutputComponent output => output.GetLinkedInputComponent(),
                _ => null
            };
            // Partners that are already selected, and duplicates found from both ends of the same
            // loop, are skipped.
            if (root is not null && !root.Attributes.Selected && !affected.Contains(root))
                affected.Add(root);
        }

        foreach (var root in affected)
        {
            // The partner's remove action joins the same record and the partner is then selected,
            // so one undo step covers the whole pair.
            args.Record.AddAction(new GH_RemoveObjectAction(root));
            root.Attributes.Selected = true;
        }
    }

    public static void RecordAddObject(GH_Document document, IGH_DocumentObject source, IGH_DocumentObject created)
    {
        var server = document.UndoServer;
        // Merging applies only when the newest undo record is the prefixed name of the source
        // object, e.g. prefix + "A" when source is named "A".
        bool merge = server.UndoCount > 0 && server.FirstUndoName == StringTable.LoadString192() + source.Name;
        document.UndoUtil.RecordAddObjectEvent(StringTable.LoadString192() + created.Name, created);
        if (merge)
            server.MergeRecords(2);
    }

    public static void Invalidate(GH_Document? document)
    {
        if (document is not null && Entries.TryGetValue(document, out var entry))
            entry.Zones = null;
    }

    public static ZoneRegistry GetZones(GH_Document document)
    {
        HookDocument(document);
        // GetValue creates an entry only if one is missing; HookDocument has normally added it
        // already.
        var entry = Entries.GetValue(document, static _ => new ZoneCacheEntry());
        // Any stored registry is returned without a revision check, so this relies on the event
        // hooks having cleared stale data.
        return entry.Zones ??= Analyze(document, Revision(document));
    }

    public static ZoneRegistry GetZonesCached(GH_Document document)
    {
        HookDocument(document);
        var entry = Entries.GetValue(document, static _ => new ZoneCacheEntry());
        int revision = Revision(document);
        // The revision check also catches rewiring, which raises neither ObjectsAdded nor
        // ObjectsDeleted.
        if (entry.Zones is null || entry.Zones.Revision != revision)
            entry.Zones = Analyze(document, revision);
        return entry.Zones;
    }

    private static void OnSolutionStart(object? sender, GH_SolutionEventArgs args)
    {
        if (sender is not GH_Document document)
            return;

        var entry = Entries.GetValue(document, static _ => new ZoneCacheEntry());
        // Rebuilt at every solution start, whatever is cached, before stale loop state is cleared.
        entry.Zones = Analyze(document);
        EndUnnecessarySolutions(entry.Zones);
    }

    private static void EndUnnecessarySolutions(ZoneRegistry analysis)
    {
        foreach (var zone in analysis.Zones)
        {
            // Skips invalid zones and zones whose output is no longer in the Blank phase.
            if (!zone.IsValid || zone.OutputComponent.Phase != GH_SolutionPhase.Blank)
                continue;

            // An input that is past iteration 0 or still holds pending data has its pending data
            // cleared, along with the zone's data.
            if (zone.InputComponent.GetCurrentIteration() != 0 || zone.InputComponent.HasPendingData())
            {
                zone.InputComponent.ClearPendingData();
                zone.ClearData();
            }
        }
    }

    private static IEnumerable<IGH_Param> GraphParameters(IGH_DocumentObject item)
    {
        // A component contributes its input params, a free parameter contributes itself, and any
        // other object contributes nothing.
        if (item is IGH_Component component)
            return component.Params.Input;
        return item is IGH_Param param ? new[] { param } : Enumerable.Empty<IGH_Param>();
    }

    private static IGH_DocumentObject? TopLevel(IGH_Param? param)
    {
        // Maps a parameter to the object that owns it; a parameter with no owner maps to itself.
        return param?.Attributes?.GetTopLevel?.DocObject ?? param;
    }

    private static int Revision(GH_Document document)
    {
        int revision = document.ObjectCount;
        foreach (var item in document.Objects)
        {
            unchecked
            {
                // unchecked lets the hash wrap on overflow. It mixes object identities, source
                // counts and source identities, and depends on object order.
                revision = revision * 31 + RuntimeHelpers.GetHashCode(item);
                foreach (var param in GraphParameters(item))
                {
                    revision = revision * 17 + param.SourceCount;
                    foreach (var source in param.Sources)
                        revision = revision * 13 + RuntimeHelpers.GetHashCode(source);
                }
            }
        }
        return revision;
    }

    private static ZoneRegistry Analyze(GH_Document document)
    {
        return Analyze(document, Revision(document));
    }

    private static ZoneRegistry Analyze(GH_Document document, int revision)
    {
        var result = new ZoneRegistry { Revision = revision };
        // With no LoopInputComponent, the result is an empty registry that still carries the
        // revision.
        bool hasLoop = false;
        foreach (var item in document.Objects)
        {
            if (item is LoopInputComponent)
            {
                hasLoop = true;
                break;
            }
        }
        if (!hasLoop)
            return result;

        // Only active objects become nodes, and objectIndex maps each one to its position in
        // objects.
        var objects = new List<IGH_ActiveObject>();
        var objectIndex = new Dictionary<IGH_DocumentObject, int>();
        foreach (var item in document.Objects)
        {
            if (item is IGH_ActiveObject active)
            {
                objectIndex[item] = objects.Count;
                objects.Add(active);
            }
        }

        var edges = new List<Loop.Core.Graph.Edge>();
        for (int consumer = 0; consumer < objects.Count; consumer++)
        {
            foreach (var param in GraphParameters(objects[consumer]))
            {
                foreach (var source in param.Sources)
                {
                    // Sources whose owner is not a node are ignored, and an object feeding itself
                    // adds no edge.
                    if (objectIndex.TryGetValue(TopLevel(source)!, out var producer) && producer != consumer)
                        edges.Add(new Loop.Core.Graph.Edge(producer, consumer));
                }
            }
        }

        var pairs = new List<Loop.Core.Graph.ZonePair>();
        var decls = new List<(LoopInputComponent Input, LoopOutputComponent Output)>();
        for (int inputIndex = 0; inputIndex < objects.Count; inputIndex++)
        {
            if (objects[inputIndex] is not LoopInputComponent input)
                continue;
            var output = input.FindOutputComponent();
            // A pair counts only when the link runs both ways and the output is itself a node.
            if (output is not null && output.GetLinkedInputComponent() == input && objectIndex.TryGetValue(output, out var outputIndex))
            {
                pairs.Add(new Loop.Core.Graph.ZonePair(inputIndex, outputIndex));
                decls.Add((input, output));
            }
        }
        if (pairs.Count == 0) return result;

        var graphResult = Loop.Core.Graph.ZoneAnalyzer.Analyze(objects.Count, edges, pairs);
        // handles, pairs, decls and graphResult.Zones share one index.
        var handles = new ZoneEntry?[pairs.Count];
        var includes = new bool[objects.Count];
        for (int index = 0; index < pairs.Count; index++)
        {
            var zoneInfo = graphResult.Zones[index];
            var handle = new ZoneEntry { InputComponent = decls[index].Input, OutputComponent = decls[index].Output, Info = zoneInfo };

            foreach (var error in zoneInfo.Errors)
            {
                // Errors tied to a node get that node's nickname appended; errors with no node,
                // and every global error, are copied as they are into every zone.
                string label = error.Node >= 0 ? StringTable.LoadString193() + objects[error.Node].NickName + StringTable.LoadString194() : string.Empty;
                handle.Errors.Add(error.Message + label);
            }
            foreach (var error in graphResult.GlobalErrors)
                handle.Errors.Add(error.Message);

            // The includes array is reused across zones, so it is cleared before each zone's
            // members are marked.
            System.Array.Clear(includes, 0, includes.Length);
            foreach (int node in zoneInfo.Members)
                includes[node] = true;
            handle.ActiveObjects = zoneInfo.Members.Select(node => objects[node]).ToArray();
            // ActiveObjects lists all members, while DocumentObjects lists only the direct
            // members.
            handle.DocumentObjects = zoneInfo.DirectMembers.Select(node => (IGH_DocumentObject)objects[node]).ToArray();
            var boundaries = new List<IGH_Param>();
            foreach (int node in zoneInfo.Members)
            {
                // Collects the input params of member components that have at least one source
                // whose owner is also a member.
                if (objects[node] is IGH_Component component)
                    foreach (var param in component.Params.Input)
                        if (param.Sources.Any(source => objectIndex.TryGetValue(TopLevel(source)!, out var producer) && includes[producer]))
                            boundaries.Add(param);
            }
            handle.Parameters = boundaries.ToArray();
            handles[index] = handle;
        }
        // Links are made in a second pass because a parent's handle may come later in the array
        // than its child.
        for (int index = 0; index < handles.Length; index++)
        {
            int parent = handles[index]!.Info.Parent;
            if (parent >= 0)
            {
                handles[index]!.Parent = handles[parent]!;
                handles[parent]!.Children.Add(handles[index]!);
            }
            result.AddZone(handles[index]!);
        }
        return result;
    }
}
