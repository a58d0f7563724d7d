/*
 * Resolves the factory default of a component input and wraps persistent parameters in a
 * type-neutral adapter. DefaultValueResolver builds a fresh component of the same type, finds the
 * matching input and caches a duplicate of its first persistent item. Reading that item goes
 * through ParamAdapter.Wrap.
 */
using System;
using System.Collections.Generic;
using App.Strings;
using CanvasControls;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace App.Geometry.Params;

internal static class DefaultValueResolver
{
    private sealed class CachedResult
    {
        public IGH_Goo? DefaultValue;

        public bool Resolved;
    }

    /// <summary>
    /// Keyed on component GUID, input index and input name; failed and null lookups are cached too,
    /// so each combination is resolved once.
    /// </summary>
    private static readonly Dictionary<string, CachedResult> Cache = new();

    public static IGH_Goo? ResolveDefault(IGH_Param param, out bool resolved)
    {
        resolved = false;
        if (param.Kind != GH_ParamKind.input || param.Attributes?.GetTopLevel?.DocObject is not IGH_Component component)
        {
            return null;
        }

        int index = component.Params.Input.IndexOf(param);
        string key = component.ComponentGuid.ToString() + StringTable.GetString78() + index + StringTable.GetString78() + param.Name;
        if (!Cache.TryGetValue(key, out CachedResult value))
        {
            value = new CachedResult();
            try
            {
                if (Instances.ComponentServer.EmitObject(component.ComponentGuid) is IGH_Component fresh)
                {
                    // Uses the same index when the name there agrees, otherwise the first input
                    // with that name, so reordered inputs still match.
                    IGH_Param match = index >= 0 && index < fresh.Params.Input.Count && fresh.Params.Input[index].Name == param.Name ? fresh.Params.Input[index] : fresh.Params.Input.Find(candidate => candidate.Name == param.Name);
                    if (match != null)
                    {
                        value.Resolved = true;
                        value.DefaultValue = ParamAdapter.Wrap(match)?.FirstItem?.Duplicate();
                    }
                }
            }
            catch (Exception)
            {
            }

            Cache[key] = value;
        }

        resolved = value.Resolved;
        return value.DefaultValue;
    }
}

internal abstract class ParamAdapter
{
    public abstract Type ElementType { get; }

    public abstract int ItemCount { get; }

    public abstract IGH_Goo? FirstItem { get; }

    public abstract bool Assign(IGH_Goo? value);

    public static ParamAdapter? Wrap(IGH_Param? param)
    {
        if (param == null)
        {
            return null;
        }

        // For a parameter based on GH_PersistentParam<GH_Number>, for example, the argument is
        // GH_Number and the adapter built is PersistentParamAdapter<GH_Number>; parameters with no
        // such base give null.
        Type? dataType = ReflectionHelper.FindGenericArgument(param.GetType(), typeof(GH_PersistentParam<>));
        if (dataType == null)
        {
            return null;
        }

        return (ParamAdapter)Activator.CreateInstance(typeof(PersistentParamAdapter<>).MakeGenericType(dataType), param)!;
    }
}
