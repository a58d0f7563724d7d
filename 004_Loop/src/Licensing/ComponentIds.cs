/*
 * Holds the fixed GUIDs that identify the plugin assembly, its components and its parameter type,
 * plus the tab and category names those items are listed under. Each GUID is parsed once from the
 * string table when the class is first used.
 */
using System;

using App.Resources;

namespace Licensing;

internal static class ComponentIds {
    /// <summary>
    /// new Guid(string) throws on a malformed string, so one bad table entry makes the first use of
    /// any member of this class fail with a type initialization error.
    /// </summary>
    public static readonly Guid AssemblyGuid = new(StringTable.LoadString110());

    public static readonly Guid LoopComponentGuid = new(StringTable.LoadString111());
    public const string LoopTabName = "Loop";

    public static readonly Guid LoopOutputComponentGuid = new(StringTable.LoadString112());

    public static readonly Guid ZoneLinkParamGuid = new(StringTable.LoadString113());
    public const string ParamsTabName = "Params";

    public static readonly Guid BrowseIterationsComponentGuid = new(StringTable.LoadString114());
    public const string LoopCategoryName = "Loop";
}
