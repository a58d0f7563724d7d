/*
 * Evaluates a component's input trees one branch at a time and writes typed output trees, and
 * describes the dropdown options that steer that evaluation. Solve takes the branch layout from
 * the input with the most branches, converts each input's matching branch into a ValueBlock,
 * gathers them with preallocated output blocks in a ComponentData, and calls the evaluate callback
 * once per branch that has items. The callback reads inputs through the clamping getters and
 * writes results through the setters, usually inside ForEachIndex. WriteBranch then turns each
 * output block back into Grasshopper goo, with the tree type picked by the same Stage-to-type
 * mapping CreateTree uses.
 */
namespace App.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading.Tasks;
    using App.Localization;
    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Data;
    using Grasshopper.Kernel.Types;
    using Rhino.Geometry;

    // One branch's input and output values, indexed by parameter. An input without data stays null.
    internal sealed class ComponentData
    {
        /// <summary>
        /// Both arrays are indexed by parameter position in the lists passed to Solve; an output
        /// slot stays null when that output is switched off.
        /// </summary>
        internal readonly ValueBlock[] Inputs, Outputs;
        /// <summary>
        /// Set by Solve to the branch's item count: the longest input list, or 0 when any supplied
        /// input branch is empty.
        /// </summary>
        public int SampleCount { get; internal set; }

        internal ComponentData(int inputCount, int outputCount) { this.Inputs = new ValueBlock[inputCount]; this.Outputs = new ValueBlock[outputCount]; }
        /// <summary>
        /// Only the lower bound of the index is checked; an index past the input count throws.
        /// </summary>
        public bool HasInput(int input) => input >= 0 && this.Inputs[input] != null && this.Inputs[input].Count > 0;
        /// <summary>
        /// The index is clamped to the last item, so a short list repeats it: with Count 3, index 5
        /// reads item 2.
        /// </summary>
        public double GetValue(int input, int index) { ValueBlock block = this.Inputs[input]; return block.Values[Math.Min(index, block.Count - 1)]; }
        public int GetRounded(int input, int index) => (int)Math.Round(this.GetValue(input, index));
        public Point3d GetPoint(int input, int index) { ValueBlock block = this.Inputs[input]; return block.Points[Math.Min(index, block.Count - 1)]; }
        public Color GetColor(int input, int index) { ValueBlock block = this.Inputs[input]; return block.Colors[Math.Min(index, block.Count - 1)]; }
        public bool AnyMasked(int index) // True when some slot of the iteration carries an invalid item.
        {
            // Each block is read at the same clamped index the getters use, so an invalid last
            // item also masks every later index of a longer iteration.
            foreach (ValueBlock block in this.Inputs)
            { if (block != null && block.Masked != null && block.Masked[Math.Min(index, block.Count - 1)]) { return true; } }
            return false;
        }
        public bool HasOutput(int output) => output >= 0 && this.Outputs[output] != null;
        /// <summary>
        /// This and the other setters write nothing for a switched-off output, so the callback need
        /// not check HasOutput before writing.
        /// </summary>
        public void SetValue(int output, int index, double value) { if (this.Outputs[output] != null) { this.Outputs[output].Values[index] = value; } }
        public void SetPoint(int output, int index, Point3d value) { if (this.Outputs[output] != null) { this.Outputs[output].Points[index] = value; } }
        public void SetColor(int output, int index, Color value) { if (this.Outputs[output] != null) { this.Outputs[output].Colors[index] = value; } }
        public void SetInt(int output, int index, int value) { if (this.Outputs[output] != null) { this.Outputs[output].Integers[index] = value; } }

        // Runs the callback for every index in [0, SampleCount). Large counts are split into
        // ranges that are processed in parallel.
        public void ForEachIndex(Action<int> callback)
        {
            // Above 1023 items the callback runs on several threads at once, so it should only
            // write to its own index.
            int count = this.SampleCount;
            if (count < 1024)
            {
                for (int index = 0; index < count; index++) { callback(index); }
                return;
            }
            // Ranges hold at least 256 indices. With 100000 items on 8 processors each range is
            // 100000 / 32 = 3125 long; with 2000 items it is 256, giving 8 ranges.
            int rangeSize = Math.Max(256, count / (System.Environment.ProcessorCount * 4));
            Parallel.ForEach(System.Collections.Concurrent.Partitioner.Create(0, count, rangeSize), range => { for (int index = range.Item1; index < range.Item2; index++) { callback(index); } });
        }
    }

    // One parameter's values for a branch and their validity.
    internal sealed class ValueBlock
    {
        public int Count;
        public double[] Values;
        public Point3d[] Points;
        public Color[] Colors;
        public int[] Integers;
        public bool[] Masked;

        // Converts one branch's items, marking items that hold no usable value.
        public static ValueBlock FromList(Stage kind, System.Collections.IList items)
        {
            // A null list gives an empty block with Count 0.
            int count = items != null ? items.Count : 0;
            ValueBlock block = new ValueBlock { Count = count };
            // Only the array for this kind is created, so an item is stored only when its goo type
            // matches the array the kind uses; the Loading kind reads into Values here.
            switch (kind)
            {
                case Stage.Active: case Stage.Pausing: block.Points = new Point3d[count]; break;
                case Stage.Paused: block.Colors = new Color[count]; break;
                default: block.Values = new double[count]; break;
            }
            for (int index = 0; index < count; index++)
            {
                object item = items[index];
                bool valid = true;
                // Integers become doubles, and vectors are kept as points so that both kinds share
                // the Points array.
                if (item is GH_Number number) { block.Values[index] = number.Value; }
                else if (item is GH_Integer integer) { block.Values[index] = integer.Value; }
                else if (item is GH_Point point) { block.Points[index] = point.Value; }
                else if (item is GH_Vector vector) { block.Points[index] = new Point3d(vector.Value); }
                else if (item is GH_Colour colour) { block.Colors[index] = colour.Value; }
                else { valid = false; }
                if (!valid)
                {
                    // The mask is created on the first invalid item, so a block with only valid
                    // items keeps Masked null and AnyMasked skips it.
                    if (block.Masked == null) { block.Masked = new bool[count]; }
                    block.Masked[index] = true;
                }
            }
            return block;
        }

        // An empty block of the given size for results; it carries no validity mask.
        public static ValueBlock Allocate(Stage kind, int count)
        {
            // Unlike FromList this allocates an Integers array for the Loading kind, matching the
            // GH_Integer tree that CreateTree makes for it.
            ValueBlock block = new ValueBlock { Count = count, Masked = null };
            switch (kind)
            {
                case Stage.Active: case Stage.Pausing: block.Points = new Point3d[count]; break;
                case Stage.Paused: block.Colors = new Color[count]; break;
                case Stage.Loading: block.Integers = new int[count]; break;
                default: block.Values = new double[count]; break;
            }
            return block;
        }
    }

    // Runs one evaluation per branch of the input with the most branches. Inputs with fewer
    // branches repeat their last branch, and within a branch shorter lists repeat their last
    // item. A supplied but empty branch makes the whole branch produce no items. Outputs that
    // are switched off get empty branches.
    internal static class ComponentDriver
    {
        public static void Solve(IList<(IGH_Param, Stage)> inputs, IList<(IGH_Param, Stage, bool)> outputs, Action<ComponentData> evaluate, IGH_DataAccess access)
        {
            // Only a strictly larger path count replaces the choice, so on a tie the earliest
            // input wins; with no inputs, or none holding data, longest stays -1.
            int longest = -1, pathCount = 0;
            for (int input = 0; input < inputs.Count; input++)
            {
                int count = inputs[input].Item1.VolatileData.PathCount;
                if (count > pathCount) { pathCount = count; longest = input; }
            }
            IGH_Structure[] trees = new IGH_Structure[outputs.Count];
            for (int output = 0; output < outputs.Count; output++) { trees[output] = CreateTree(outputs[output].Item2); }
            if (longest < 0) // Nothing supplied: every output gets an empty tree.
            {
                for (int output = 0; output < outputs.Count; output++) { access.SetDataTree(output, trees[output]); }
                return;
            }
            // Output branches take their paths from this input, so every output tree copies its
            // branch layout.
            IGH_Structure source = inputs[longest].Item1.VolatileData;
            for (int branch = 0; branch < pathCount; branch++)
            {
                GH_Path path = source.get_Path(branch);
                ComponentData data = new ComponentData(inputs.Count, outputs.Count);
                int count = 0;
                bool empty = false;
                for (int input = 0; input < inputs.Count; input++)
                {
                    IGH_Structure tree = inputs[input].Item1.VolatileData;
                    if (tree.PathCount == 0) { continue; } // No data: the slot stays null.
                    // An input with fewer branches reuses its last one: with 3 branches on the
                    // longest input and 1 on this one, branches 0, 1 and 2 all read branch 0.
                    ValueBlock block = ValueBlock.FromList(inputs[input].Item2, tree.get_Branch(Math.Min(branch, tree.PathCount - 1)));
                    data.Inputs[input] = block;
                    if (block.Count == 0) { empty = true; } // Supplied but empty: its branch yields nothing.
                    // With 4 items in one input and 1 in another the branch runs 4 iterations, and
                    // the single item repeats through the clamping getters.
                    count = Math.Max(count, block.Count);
                }
                if (empty) { count = 0; } // An empty input's branch contributes nothing to the item count.
                data.SampleCount = count;
                // Blocks are sized by count before evaluation, so a zero-item branch still gets an
                // empty block for each enabled output.
                for (int output = 0; output < outputs.Count; output++) { if (outputs[output].Item3) { data.Outputs[output] = ValueBlock.Allocate(outputs[output].Item2, count); } }
                // The callback is skipped for empty branches, so it may assume at least one item.
                if (count > 0) { evaluate(data); }
                for (int output = 0; output < outputs.Count; output++)
                {
                    // A switched-off output still gets its path created with zero items, keeping
                    // its branch layout in line with the enabled outputs.
                    if (outputs[output].Item3) { WriteBranch(trees[output], path, outputs[output].Item2, data, output, data.SampleCount); }
                    else { WriteBranch(trees[output], path, outputs[output].Item2, data, output, 0); }
                }
            }
            for (int output = 0; output < outputs.Count; output++) { access.SetDataTree(output, trees[output]); }
        }

        /// <summary>
        /// The casts in WriteBranch rely on this mapping; changing one without the other breaks
        /// them.
        /// </summary>
        private static IGH_Structure CreateTree(Stage kind)
        {
            switch (kind)
            {
                case Stage.Active: return new GH_Structure<GH_Point>();
                case Stage.Pausing: return new GH_Structure<GH_Vector>();
                case Stage.Paused: return new GH_Structure<GH_Colour>();
                case Stage.Loading: return new GH_Structure<GH_Integer>();
                default: return new GH_Structure<GH_Number>();
            }
        }

        // Items whose inputs were invalid are written as null.
        private static void WriteBranch(IGH_Structure tree, GH_Path path, Stage kind, ComponentData data, int output, int count)
        {
            // The block is null only for switched-off outputs, which reach this method with count
            // 0 and so never read it.
            ValueBlock block = data.Outputs[output];
            switch (kind)
            {
                case Stage.Active:
                    var points = ((GH_Structure<GH_Point>)tree).EnsurePath(path);
                    // A masked index still adds a null entry, so item positions stay aligned with
                    // the inputs.
                    for (int index = 0; index < count; index++) { points.Add(data.AnyMasked(index) ? null : new GH_Point(block.Points[index])); }
                    break;
                case Stage.Pausing:
                    var vectors = ((GH_Structure<GH_Vector>)tree).EnsurePath(path);
                    for (int index = 0; index < count; index++) { vectors.Add(data.AnyMasked(index) ? null : new GH_Vector(new Vector3d(block.Points[index]))); }
                    break;
                case Stage.Paused:
                    var colours = ((GH_Structure<GH_Colour>)tree).EnsurePath(path);
                    for (int index = 0; index < count; index++) { colours.Add(data.AnyMasked(index) ? null : new GH_Colour(block.Colors[index])); }
                    break;
                case Stage.Loading:
                    var integers = ((GH_Structure<GH_Integer>)tree).EnsurePath(path);
                    for (int index = 0; index < count; index++) { integers.Add(data.AnyMasked(index) ? null : new GH_Integer(block.Integers[index])); }
                    break;
                default:
                    var numbers = ((GH_Structure<GH_Number>)tree).EnsurePath(path);
                    for (int index = 0; index < count; index++) { numbers.Add(data.AnyMasked(index) ? null : new GH_Number(block.Values[index])); }
                    break;
            }
        }
    }

    // A dropdown option: named choices with the values they stand for, a default and the
    // current selection.
    internal sealed class ParamDescriptor
    {
        /// <summary>
        /// Name and Description are only stored here.
        /// </summary>
        public readonly string Name, Description;
        public readonly string[] Choices, DisplayChoices, Hints;
        public readonly int[] Values;
        public readonly int Default;
        public bool IsToggle { get; private set; }
        // The value of the current selection.
        public int Selected;
        public Func<bool> EnabledCheck = () => true;

        /// <summary>
        /// The selection starts at the default value, and the display names fall back to the choice
        /// names when none are given.
        /// </summary>
        public ParamDescriptor(string name, string description, string[] choices, int[] values, int defaultValue, string[] hints = null, string[] displayChoices = null)
        {
            this.Name = name; this.Description = description; this.Choices = choices; this.Values = values; this.Default = defaultValue; this.Selected = defaultValue; this.Hints = hints; this.DisplayChoices = displayChoices ?? choices;
        }

        // An Off/On toggle whose hints both read the given text.
        public static ParamDescriptor CreateToggle(string name, string description, bool onByDefault, string hint)
        {
            // The two choices carry the values 0 and 1, so IsOn matches the second choice.
            ParamDescriptor descriptor = new ParamDescriptor(name, description, new[] { StringTable.GetString133(), StringTable.GetString134() }, new[] { 0, 1 }, onByDefault ? 1 : 0, new[] { hint, hint });
            descriptor.IsToggle = true;
            return descriptor;
        }

        public static ParamDescriptor CreateFromDims(params int[] dims)
        {
            // Each dimension's label is its number followed by a shared suffix, and the values are
            // the dimensions themselves.
            string[] names = Array.ConvertAll(dims, dimension => dimension + StringTable.GetString166());
            // Dimensions 3, 2 and 1 each get their own hint; any other number gets a shared
            // fallback hint.
            string[] hints = Array.ConvertAll(dims, dimension => dimension == 3 ? StringTable.GetString168() : dimension == 2 ? StringTable.GetString169() : dimension == 1 ? StringTable.GetString170() : StringTable.GetString167());
            // With three or more dimensions the default is 3, else the first entry: for (1, 2, 3)
            // it is 3, for (2, 3) it is 2. The list needs at least one entry for dims[0] to exist.
            return new ParamDescriptor(StringTable.GetString135(), StringTable.GetString135(), names, dims, dims.Length >= 3 ? 3 : dims[0], hints, null);
        }

        /// <summary>
        /// Any nonzero value counts as on, not just 1.
        /// </summary>
        public bool IsOn => this.Selected != 0;
        public int SelectedIndex => Math.Max(0, Array.IndexOf(this.Values, this.Selected)); // A selection that doesn't exist yet reads as the first mode.
        public string SelectedName => this.Choices[this.SelectedIndex];
        public string SelectedDisplay => this.DisplayChoices[this.SelectedIndex];

        // Ignores values that aren't among the choices, keeping the current selection.
        public void Select(int value) { if (Array.IndexOf(this.Values, value) >= 0) { this.Selected = value; } }
    }
}
