/*
 * Picks one iteration out of a data tree in which the first index of each branch path marks the
 * iteration. The distinct first indices are gathered in ascending order, and their count is
 * output. The selected id is then resolved. Every branch for that id is copied out through
 * StructureHelpers.ExtractBranches.
 */
using System;
using System.Collections.Generic;
using App.Resources;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Licensing;

namespace Loop.Components
{
    public sealed class BrowseIterationsComponent : GH_Component
    {
        public BrowseIterationsComponent()
            : base(StringTable.LoadString199(), StringTable.LoadString200(), StringTable.LoadString201(), StringTable.LoadString197(), StringTable.LoadString11())
        {
        }

        public override Guid ComponentGuid => ComponentIds.BrowseIterationsComponentGuid;

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => LoopIcons.GetLinesIcon();

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(StringTable.LoadString202(), StringTable.LoadString203(), StringTable.LoadString204(), GH_ParamAccess.tree);
            // The default of -1 picks the last iteration. Negative values count back from the end,
            // while zero and positive values are used as iteration ids directly rather than as
            // positions.
            pManager.AddIntegerParameter(StringTable.LoadString205(), StringTable.LoadString206(), StringTable.LoadString207(), GH_ParamAccess.item, -1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(StringTable.LoadString208(), StringTable.LoadString209(), StringTable.LoadString210(), GH_ParamAccess.tree);
            pManager.AddIntegerParameter(StringTable.LoadString147(), StringTable.LoadString71(), StringTable.LoadString211(), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!DA.GetDataTree(0, out GH_Structure<IGH_Goo> tree))
            {
                return;
            }

            int selectedIteration = -1;
            DA.GetData(1, ref selectedIteration);

            // The SortedSet drops duplicate first indices and keeps them ascending, so a negative
            // selection can be turned into a position. Empty paths carry no iteration id and are
            // skipped.
            SortedSet<int> iterationIds = new SortedSet<int>();
            foreach (GH_Path path in tree.Paths)
            {
                if (path.Length > 0)
                {
                    iterationIds.Add(path.Indices[0]);
                }
            }

            // The count is written before the empty check, so a tree with no iterations still
            // reports 0 while the tree output stays unset.
            DA.SetData(1, iterationIds.Count);
            if (iterationIds.Count == 0)
            {
                return;
            }

            if (selectedIteration < 0)
            {
                List<int> iterationList = new List<int>(iterationIds);
                // With ids {0, 3, 7}, a selection of -1 gives 3 + -1 = 2, which is id 7. A
                // selection of -4 gives -1, which triggers the warning.
                int normalizedIndex = iterationList.Count + selectedIteration;
                if (normalizedIndex < 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"{StringTable.LoadString212()}{iterationList.Count}{StringTable.LoadString213()}");
                    return;
                }

                selectedIteration = iterationList[normalizedIndex];
            }

            // A non-negative id that is not in the set, such as 1 among {0, 3, 7}, sets found to
            // false. The returned structure is still output after the warning.
            GH_Structure<IGH_Goo> result = StructureHelpers.ExtractBranches(tree, selectedIteration, out bool found);
            if (!found)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{StringTable.LoadString159()}{selectedIteration}{StringTable.LoadString214()}");
            }

            DA.SetDataTree(0, result);
        }
    }
}
