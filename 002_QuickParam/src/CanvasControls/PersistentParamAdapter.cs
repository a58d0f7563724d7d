/*
 * Exposes a GH_PersistentParam<TGoo>'s persistent data through ParamAdapter, supporting item
 * counts, reads of the first item and replacement of the data with a single value.
 */
using System;
using App.Geometry.Params;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace CanvasControls;

internal sealed class PersistentParamAdapter<TGoo> : ParamAdapter
    where TGoo : class, IGH_Goo
{
    private readonly GH_PersistentParam<TGoo> param;

    public PersistentParamAdapter(IGH_Param param)
    {
        // The cast throws when the parameter is not a GH_PersistentParam<TGoo>; Wrap builds this
        // type with the argument found on the parameter's type.
        this.param = (GH_PersistentParam<TGoo>)param;
    }

    public override Type ElementType
    {
        get
        {
            return typeof(TGoo);
        }
    }

    public override int ItemCount
    {
        get
        {
            return param.PersistentData.DataCount;
        }
    }

    public override IGH_Goo? FirstItem
    {
        get
        {
            return param.PersistentData.DataCount == 0 ? null : param.PersistentData.get_FirstItem(false);
        }
    }

    /// <summary>
    /// Null clears the data. A value of another goo type is converted through a new TGoo's
    /// CastFrom, for example GH_Integer into GH_Number. An abstract or interface TGoo, or a failed
    /// cast, returns false and leaves the data untouched.
    /// </summary>
    public override bool Assign(IGH_Goo? value)
    {
        TGoo? converted = null;
        if (value != null)
        {
            converted = value as TGoo;
            if (converted == null)
            {
                if (typeof(TGoo).IsInterface || typeof(TGoo).IsAbstract)
                {
                    return false;
                }

                converted = (TGoo)Activator.CreateInstance(typeof(TGoo))!;
                if (!converted.CastFrom(value))
                {
                    return false;
                }
            }
        }

        param.PersistentData.Clear();
        if (converted != null)
        {
            param.PersistentData.Append(converted);
        }

        return true;
    }
}
