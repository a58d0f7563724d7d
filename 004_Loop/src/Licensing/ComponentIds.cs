using System;

using App.Resources;

namespace Licensing;

internal static class ComponentIds {
    public static readonly Guid AssemblyGuid = new(StringTable.LoadString110());

    public static readonly Guid LoopComponentGuid = new(StringTable.LoadString111());
    public const string LoopTabName = "Loop";

    public static readonly Guid SecondaryGuid = new(StringTable.LoadString112());

    public static readonly Guid TertiaryGuid = new(StringTable.LoadString113());
    public const string ParamsTabName = "Params";

    public static readonly Guid QuaternaryGuid = new(StringTable.LoadString114());
    public const string LoopCategoryName = "Loop";
}
