/*
 * Supplies the plugin metadata that Grasshopper shows: name, description, author, contact, icon
 * and version. The identifier comes from ComponentIds.
 */
using System;
using System.Drawing;

using App.Resources;

using Grasshopper.Kernel;

namespace Loop;

public sealed class LoopInfo : GH_AssemblyInfo {
    public override string Name => StringTable.LoadString11();
    public override string Description => StringTable.LoadString115();

    public override Guid Id => Licensing.ComponentIds.AssemblyGuid;

    public override string AuthorName => StringTable.LoadString6();
    public override string AuthorContact => StringTable.LoadString116();

    public override Bitmap Icon => Licensing.LoopIcons.GetIcon();
    /// <summary>
    /// Uses three version parts, such as 1.2.3, and falls back to a string-table value when the
    /// assembly has no version.
    /// </summary>
    public override string Version =>
        typeof(LoopInfo).Assembly.GetName().Version?.ToString(3) ?? StringTable.LoadString117();
}
