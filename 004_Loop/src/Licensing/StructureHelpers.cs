/*
 * Converts and reshapes Grasshopper data trees of IGH_Goo. It can copy any structure into a goo
 * tree, duplicate one, nest one tree under a leading path index, pull out the branches whose first
 * index matches, and scan for a true value. A null input gives an empty tree, or false, rather
 * than an exception.
 */
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Collections.Generic;

namespace Licensing;

internal static class StructureHelpers
{
    public static GH_Structure<IGH_Goo> ToGooStructure(IGH_Structure s)
    {
        var tree = new GH_Structure<IGH_Goo>();
        if (s == null) return tree;
        for (int p = 0; p < s.PathCount; p++)
        {
            var path = s.get_Path(p);
            var branch = s.get_Branch(p);
            var items = new List<IGH_Goo>(branch != null ? branch.Count : 0);
            // Items that are not IGH_Goo are added as null, which keeps each branch's count and
            // item positions.
            if (branch != null) foreach (var o in branch) items.Add(o as IGH_Goo);
            // Every source path is copied, so an empty or null branch still appears in the result
            // as an empty branch.
            tree.AppendRange(items, new GH_Path(path));
        }
        return tree;
    }

    public static GH_Structure<IGH_Goo> CloneStructure(GH_Structure<IGH_Goo> source)
    {
        return source == null ? new GH_Structure<IGH_Goo>() : source.Duplicate();
    }

    public static void GraftStructure(GH_Structure<IGH_Goo> dst, GH_Structure<IGH_Goo> src, int element)
    {
        if (src == null) return;
        for (int i = 0; i < src.PathCount; i++)
        {
            // With element 2, the path {0;1} becomes {2;0;1}; the items are appended, so anything
            // already in dst at that path is kept.
            var p = src.Paths[i].PrependElement(element);
            dst.EnsurePath(p);
            dst.AppendRange(src.Branches[i], p);
        }
    }

    public static GH_Structure<IGH_Goo> ExtractBranches(IGH_Structure s, int element, out bool found)
    {
        var result = new GH_Structure<IGH_Goo>();
        found = false;
        if (s == null) return result;
        for (int p = 0; p < s.PathCount; p++)
        {
            var path = s.get_Path(p);
            if (path.Length >= 1 && path.get_Dimension(0) == element)
            {
                found = true;
                var items = new List<IGH_Goo>();
                foreach (var o in s.get_Branch(p)) items.Add(o as IGH_Goo);
                // With element 3, the path {3;1} becomes {1}, and the one-index path {3} maps to
                // {0}.
                var newPath = path.Length > 1 ? path.CullFirstElement() : new GH_Path(0);
                result.EnsurePath(newPath);
                result.AppendRange(items, newPath);
            }
        }
        return result;
    }

    public static bool HasTrueValue(IGH_Structure? s)
    {
        if (s == null) return false;
        for (int p = 0; p < s.PathCount; p++)
        {
            foreach (var o in s.get_Branch(p))
            {
                var b = o as GH_Boolean;
                if (b != null && b.Value) return true;
                var goo = o as IGH_Goo;
                // GH_Boolean was already checked above; any other goo counts only when
                // CastTo<bool> succeeds and yields true.
                if (goo != null && !(o is GH_Boolean))
                {
                    bool v = false;
                    if (goo.CastTo<bool>(out v) && v) return true;
                }
            }
        }
        return false;
    }
}
