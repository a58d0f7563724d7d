/*
 * Runs a Grasshopper loop in which an output component finds its linked input component and the
 * zone of objects between them, checks both, and then feeds each pass's results back through the
 * input so the zone can solve again. Solve runs the checks and caps the iteration count. It then
 * opens a ComputeGuard, which Iterate polls between passes. Iterate writes the state trees (or
 * their per-iteration history) and any extra trees to the outputs, and reports stop, timeout and
 * error summaries. VolatileDataSnapshot records the zone's data at one chosen pass and writes it
 * back after the loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Resources;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Loop.Components;
using Loop.Zone;

namespace Licensing;

internal static class LoopSolver
{
    public static void Solve(LoopOutputComponent component, IGH_DataAccess access)
    {
        GH_Document document = component.OnPingDocument();
        if (document == null)
            return;

        // Clears the message before any early return, so a failed check does not leave the count
        // and duration from an earlier solve.
        component.Message = null;

        if (!LicenseManager.CheckLicence(component))
            return;

        LoopInputComponent input = component.GetLinkedInputComponent();
        if (input == null)
        {
            // The error text depends on whether the first input has more than one source wire or
            // none.
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                component.Params.Input[0].SourceCount > 1 ? StringTable.LoadString152() : StringTable.LoadString151());
            return;
        }
        if (input.Locked)
        {
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.LoadString153());
            return;
        }

        ZoneEntry zone = ZoneCache.GetZones(document).FindZone(component);
        if (zone == null)
        {
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.LoadString154());
            return;
        }
        if (!zone.IsValid)
        {
            foreach (string message in zone.Errors.Distinct())
                component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
            return;
        }
        // Results are fed back to the input item by item by index, so the input and output item
        // kinds must match.
        if (!ZoneManager.HaveSameKinds(input.Items, component.Items))
        {
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.LoadString155());
            return;
        }

        int iterations = input.GetResolvedIterations();
        // A maximum of zero or less means no cap. For example, 500 resolved iterations with a
        // maximum of 100 gives a warning and runs 100.
        if (component.GetMaxIterations() > 0 && iterations > component.GetMaxIterations())
        {
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                $"{StringTable.LoadString156()}{component.GetMaxIterations()}{StringTable.LoadString157()}");
            iterations = component.GetMaxIterations();
        }

        // Iterate reads guard.Elapsed before the using block disposes the guard.
        using (ComputeGuard guard = new ComputeGuard(document, component.GetTimeoutMs()))
            Iterate(component, input, zone, iterations, guard, access);
    }

    private static void Iterate(LoopOutputComponent component, LoopInputComponent input,
        ZoneEntry zone, int iterations, ComputeGuard guard, IGH_DataAccess access)
    {
        // State parameters start at GetInputBaseOffset and extra parameters start at
        // GetExtraInputStart, each as a contiguous run.
        int itemCount = component.Items.Count;
        IGH_Param[] itemParams = new IGH_Param[itemCount];
        for (int i = 0; i < itemCount; i++)
            itemParams[i] = component.Params.Input[component.GetInputBaseOffset() + i];

        int extraCount = component.GetExtraItems().Count;
        IGH_Param[] extraParams = new IGH_Param[extraCount];
        for (int i = 0; i < extraCount; i++)
            extraParams[i] = component.Params.Input[component.GetExtraInputStart() + i];

        IGH_Param stopParam = component.GetStopInputParam();

        List<GH_Structure<IGH_Goo>> extraResults = null;
        List<GH_Structure<IGH_Goo>> extraHistory = null;
        List<GH_Structure<IGH_Goo>> history = null;
        int completed = 0;
        string stopReason = null;
        bool stoppedByCondition = false;
        string firstError = null;
        int errorCount = 0;
        VolatileDataSnapshot snapshot = null;
        List<GH_Structure<IGH_Goo>> results;
        // With zero iterations the zone is not solved, and the outputs are shallow copies of the
        // input's last payloads.
        if (iterations == 0)
        {
            results = input.GetLastPayloads().Select(static s => s.ShallowDuplicate()).ToList();
        }
        else
        {
            // Leftover pending data or a nonzero current iteration from an earlier run is cleared,
            // so pass 0 solves from the input's own data.
            if (input.HasPendingData() || input.GetCurrentIteration() != 0)
            {
                input.ClearPendingData();
                zone.ClearData();
            }

            // Pass 0 collects here, while later passes collect only after SetPendingData has
            // handed over the previous results.
            RecollectInputs(itemParams, stopParam);

            // History holds one tree per item, and each pass's results are grafted under that
            // pass's index.
            if (component.GetKeepHistory())
            {
                history = Enumerable.Range(0, itemCount)
                    .Select(static _ => new GH_Structure<IGH_Goo>()).ToList();
                extraHistory = Enumerable.Range(0, extraCount)
                    .Select(static _ => new GH_Structure<IGH_Goo>()).ToList();
            }

            results = null;

            try
            {
                for (int iteration = 0; iteration < iterations; iteration++)
                {
                    // Pass 0 does not consult the guard, so with at least one iteration requested,
                    // one pass always starts.
                    if (iteration > 0)
                    {
                        if (!guard.CanContinue())
                        {
                            stopReason = guard.StopReason;
                            break;
                        }

                        // The previous pass's results become the input's pending data, and the
                        // zone is cleared so that recollecting solves its objects again from that
                        // data.
                        input.SetPendingData(iteration, results);
                        zone.ClearData();
                        RecollectInputs(itemParams, stopParam);
                    }

                    // completed counts passes whose outputs were read. If a later step throws, it
                    // still reflects the last full read.
                    results = ReadOutputs(itemParams, component.GetCopyData());
                    completed = iteration + 1;

                    // Every pass with an error adds to errorCount, but only the first error's text
                    // is kept, tagged with its zero-based pass.
                    string error = FindFirstError(zone);
                    if (error != null)
                    {
                        errorCount++;
                        if (firstError == null)
                            firstError = $"{StringTable.LoadString158()}{iteration}{StringTable.LoadString18()}{error}";
                    }

                    if (history != null)
                    {
                        for (int i = 0; i < itemCount; i++)
                        {
                            StructureHelpers.GraftStructure(history[i], results[i], iteration);
                        }

                        if (extraCount > 0)
                        {
                            // With history kept, the extras are read on every pass. Without it,
                            // they are read once after the loop from the final state.
                            RecollectInputs(extraParams, null);
                            List<GH_Structure<IGH_Goo>> extras = ReadOutputs(extraParams, false);
                            for (int i = 0; i < extraCount; i++)
                            {
                                StructureHelpers.GraftStructure(extraHistory[i], extras[i], iteration);
                            }
                        }
                    }

                    // The zone is captured at the inspected pass so its data can be put back once
                    // later passes overwrite it.
                    if (component.GetInspectIteration() == iteration)
                        snapshot = VolatileDataSnapshot.Capture(zone);

                    // The stop input is checked after the outputs are read, so the stopping pass
                    // is kept. True at pass 3 gives completed = 4.
                    if (stopParam is not null)
                    {
                        if (StructureHelpers.HasTrueValue(stopParam.VolatileData))
                        {
                            stoppedByCondition = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop. results keeps the last pass that was read, or stays
                // null if pass 0 failed.
                component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"{StringTable.LoadString159()}{completed}{StringTable.LoadString160()}{ex.Message}");
            }

            try
            {
                if (extraHistory is not null)
                {
                    extraResults = extraHistory;
                }
                else if (extraCount > 0 && completed > 0)
                {
                    RecollectInputs(extraParams, null);
                    extraResults = ReadOutputs(extraParams, component.GetCopyData());
                }
            }
            catch (Exception ex)
            {
                component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.LoadString161() + ex.Message);
            }
            finally
            {
                // Runs even if reading the extras throws, so the input never keeps loop data after
                // solving.
                input.ClearPendingData();
            }

            // If the inspected pass was the last completed one, the zone already holds its data,
            // so no restore is needed.
            if (snapshot != null && completed - 1 != component.GetInspectIteration())
                snapshot.Restore();

            bool recomputed = false;
            // Restored objects are marked Computed and skipped here. Only objects still Blank are
            // collected and solved again.
            foreach (IGH_ActiveObject activeObject in zone.ActiveObjects)
            {
                if (activeObject.Phase != GH_SolutionPhase.Blank)
                    continue;
                activeObject.CollectData();
                activeObject.ComputeData();
                recomputed = true;
            }

            // A new error is recorded only when none was seen during the loop, and it is
            // attributed to the last completed pass, never below 0.
            if (recomputed && firstError == null)
            {
                string error = FindFirstError(zone);
                if (error != null)
                {
                    errorCount++;
                    firstError = $"{StringTable.LoadString158()}{Math.Max(0, completed - 1)}{StringTable.LoadString18()}{error}";
                }
            }

            // When no pass finished reading, the input's last payloads are used as the state
            // outputs.
            if (results == null)
                results = input.GetLastPayloads();
        }

        // When history is kept, it replaces the final results on the state outputs.
        List<GH_Structure<IGH_Goo>> output = history ?? results;
        for (int i = 0; i < itemCount && i < output.Count; i++)
            access.SetDataTree(i, output[i]);

        if (extraResults != null)
        {
            // The extra outputs come after the state outputs, starting at index GetStateItemCount.
            for (int i = 0; i < extraCount && i < extraResults.Count; i++)
                access.SetDataTree(component.GetStateItemCount() + i, extraResults[i]);
        }

        double elapsedMs = guard.Elapsed.TotalMilliseconds;
        component.SetCompletedIterations(completed);
        component.SetElapsedMs(elapsedMs);
        component.Message = $"{completed}{StringTable.LoadString162()}{FormatDuration(elapsedMs)}";

        if (stoppedByCondition)
        {
            // The remark names the zero-based pass that stopped, which is completed - 1.
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                $"{StringTable.LoadString163()}{completed - 1}{StringTable.LoadString139()}{completed}{StringTable.LoadString164()}{iterations}{StringTable.LoadString165()}");
        }

        if (stopReason != null)
        {
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                $"{stopReason}{StringTable.LoadString166()}{completed}{StringTable.LoadString164()}{iterations}{StringTable.LoadString167()}");
        }

        if (firstError != null)
        {
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                $"{errorCount}{StringTable.LoadString168()}{firstError}");
        }

        // An inspected pass index at or beyond the completed count was never captured, so it is
        // reported as not reached.
        if (component.GetInspectIteration() >= completed && iterations > 0)
        {
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                $"{StringTable.LoadString169()}{component.GetInspectIteration()}{StringTable.LoadString170()}");
        }
    }

    /// <summary>
    /// The stop parameter is collected before the item parameters, and both are cleared first so
    /// stale data is not kept.
    /// </summary>
    private static void RecollectInputs(IGH_Param[] parameters, IGH_Param stopParam)
    {
        if (stopParam != null)
        {
            stopParam.ClearData();
            stopParam.CollectData();
        }

        foreach (IGH_Param param in parameters)
        {
            param.ClearData();
            param.CollectData();
        }
    }

    /// <summary>
    /// When clone is true, each tree is copied after conversion. Extras read for history are passed
    /// false and are not copied.
    /// </summary>
    private static List<GH_Structure<IGH_Goo>> ReadOutputs(IGH_Param[] parameters, bool clone)
    {
        List<GH_Structure<IGH_Goo>> list = new List<GH_Structure<IGH_Goo>>(parameters.Length);
        foreach (IGH_Param param in parameters)
        {
            GH_Structure<IGH_Goo> tree = StructureHelpers.ToGooStructure(param.VolatileData);
            list.Add(clone ? StructureHelpers.CloneStructure(tree) : tree);
        }

        return list;
    }

    /// <summary>
    /// Returns the first zone object with an error level, as its nickname followed by its first
    /// error message or a fallback text. Returns null if there is none.
    /// </summary>
    private static string FindFirstError(ZoneEntry zone)
    {
        foreach (IGH_ActiveObject activeObject in zone.ActiveObjects)
        {
            if (activeObject.RuntimeMessageLevel != GH_RuntimeMessageLevel.Error)
                continue;
            IList<string> messages = activeObject.RuntimeMessages(GH_RuntimeMessageLevel.Error);
            return activeObject.NickName + StringTable.LoadString18() + (messages.Count > 0 ? messages[0] : StringTable.LoadString171());
        }

        return null;
    }

    /// <summary>
    /// Three ranges are used: below 10 ms and below 1000 ms use their own formats, and anything
    /// else is shown in seconds, so 2500 ms becomes 2.5 before formatting.
    /// </summary>
    private static string FormatDuration(double milliseconds)
    {
        if (milliseconds < 10.0)
            return milliseconds.ToString(StringTable.LoadString176(), CultureInfo.InvariantCulture) + StringTable.LoadString175();
        if (milliseconds < 1000.0)
            return milliseconds.ToString(StringTable.LoadString174(), CultureInfo.InvariantCulture) + StringTable.LoadString175();
        return (milliseconds / 1000.0).ToString(StringTable.LoadString172(), CultureInfo.InvariantCulture) + StringTable.LoadString173();
    }
}

/// <summary>
/// Holds pairs of a parameter and the tree it carried when captured, to be written back by Restore.
/// </summary>
internal sealed class VolatileDataSnapshot
{
    private readonly List<(IGH_Param Target, GH_Structure<IGH_Goo> Tree)> entries =
        new List<(IGH_Param Target, GH_Structure<IGH_Goo> Tree)>();

    /// <summary>
    /// Skips objects still in Blank phase. A component adds each of its output parameters, and a
    /// standalone parameter adds itself.
    /// </summary>
    public static VolatileDataSnapshot Capture(ZoneEntry zone)
    {
        VolatileDataSnapshot snapshot = new VolatileDataSnapshot();
        foreach (IGH_ActiveObject activeObject in zone.ActiveObjects)
        {
            if (activeObject.Phase == GH_SolutionPhase.Blank)
                continue;

            if (activeObject is IGH_Component component)
            {
                foreach (IGH_Param output in component.Params.Output)
                    snapshot.entries.Add((output, StructureHelpers.ToGooStructure(output.VolatileData)));
            }
            else if (activeObject is IGH_Param param)
            {
                snapshot.entries.Add((param, StructureHelpers.ToGooStructure(param.VolatileData)));
            }
        }

        return snapshot;
    }

    /// <summary>
    /// Replaces each target's data with the captured tree and marks it Computed, so the recompute
    /// pass in Iterate skips it.
    /// </summary>
    public void Restore()
    {
        foreach ((IGH_Param Target, GH_Structure<IGH_Goo> Tree) entry in this.entries)
        {
            IGH_Param target = entry.Target;
            GH_Structure<IGH_Goo> tree = entry.Tree;
            target.ClearData();
            target.AddVolatileDataTree(tree);
            target.Phase = GH_SolutionPhase.Computed;
        }
    }
}
