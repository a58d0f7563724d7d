/*
 * Defines a hidden, optional Grasshopper parameter that holds generic goo values and shows the
 * loop-arrow icon. Its context menu is cut down to the object name, runtime messages and wire
 * disconnection.
 */
using System;
using System.Drawing;
using App.Resources;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Licensing;

namespace Loop.Params;

public sealed class ZoneLinkParam : GH_Param<IGH_Goo>
{
    public ZoneLinkParam()
        : base(new GH_InstanceDescription(StringTable.LoadString195(), StringTable.LoadString195(),
            StringTable.LoadString196(), StringTable.LoadString197(), StringTable.LoadString11()))
    {
        // Being optional, it raises no missing-input warning when nothing is connected.
        Optional = true;
    }

    public override Guid ComponentGuid => ComponentIds.ZoneLinkParamGuid;
    public override string TypeName => StringTable.LoadString198();
    /// <summary>
    /// A new item is an empty GH_ObjectWrapper, so any value can be held.
    /// </summary>
    protected override IGH_Goo InstantiateT() => new GH_ObjectWrapper();
    public override GH_Exposure Exposure => GH_Exposure.hidden;
    protected override Bitmap Icon => LoopIcons.GetLoopArrowIcon();

    public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {
        // The default items are removed first, so only the entries added below appear.
        menu.Items.Clear();
        Menu_AppendObjectName(menu);
        GH_DocumentObject.Menu_AppendSeparator(menu);
        Menu_AppendRuntimeMessages(menu);
        Menu_AppendDisconnectWires(menu);
    }
}
