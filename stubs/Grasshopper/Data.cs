// Stand-in for the Grasshopper host: data trees (paths, structures).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public sealed class GH_Path : IComparable<GH_Path>
    {
        public GH_Path(params int[] indices) { Indices = indices.Length == 0 ? new[] { 0 } : (int[])indices.Clone(); }
        public GH_Path(GH_Path other) : this(other.Indices) { }

        public int[] Indices { get; }
        public int Length => Indices.Length;
        public int get_Dimension(int index) => Indices[index];
        public GH_Path PrependElement(int element) => new GH_Path(new[] { element }.Concat(Indices).ToArray());
        public GH_Path CullFirstElement() => new GH_Path(Indices.Skip(1).ToArray());

        public override string ToString() => "{" + string.Join(";", Indices) + "}";

        public static GH_Path Parse(string text) =>
            new GH_Path(text.Trim('{', '}', ' ').Split(';').Select(int.Parse).ToArray());

        public override bool Equals(object obj) => obj is GH_Path other && Indices.SequenceEqual(other.Indices);
        public override int GetHashCode() => Indices.Aggregate(17, (hash, index) => hash * 31 + index);

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Length, other.Length); i++)
                if (Indices[i] != other.Indices[i]) return Indices[i].CompareTo(other.Indices[i]);
            return Length.CompareTo(other.Length);
        }
    }

    public interface IGH_Structure
    {
        int PathCount { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
        IList<GH_Path> Paths { get; }
        GH_Path get_Path(int index);
        IList get_Branch(int index);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        void Clear();
    }

    public sealed class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly SortedList<GH_Path, List<T>> branches = new SortedList<GH_Path, List<T>>();

        public int PathCount => branches.Count;
        public int DataCount => branches.Values.Sum(branch => branch.Count);
        public bool IsEmpty => DataCount == 0;
        public IList<GH_Path> Paths => branches.Keys;
        public IList<List<T>> Branches => branches.Values;

        public GH_Path get_Path(int index) => branches.Keys[index];
        public IList get_Branch(int index) => branches.Values[index];

        public List<T> EnsurePath(GH_Path path)
        {
            if (!branches.TryGetValue(path, out var branch)) branches.Add(new GH_Path(path), branch = new List<T>());
            return branch;
        }

        public void Append(T data) => Append(data, new GH_Path(0));
        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        public T get_FirstItem(bool skipNulls) => branches.Values.SelectMany(branch => branch).FirstOrDefault(item => item != null || !skipNulls);

        /// <summary>A copy with new branch lists holding the same items.</summary>
        public GH_Structure<T> ShallowDuplicate()
        {
            var copy = new GH_Structure<T>();
            foreach (var branch in branches) copy.AppendRange(branch.Value, branch.Key);
            return copy;
        }

        /// <summary>A copy whose goo are copies too (through their casts).</summary>
        public GH_Structure<T> Duplicate()
        {
            var copy = new GH_Structure<T>();
            foreach (var branch in branches)
                copy.AppendRange(branch.Value.Select(item => item == null ? item : (T)item.Duplicate()), branch.Key);
            return copy;
        }

        public IEnumerable<IGH_Goo> AllData(bool skipNulls)
        {
            foreach (var branch in branches.Values)
                foreach (var item in branch)
                    if (item != null || !skipNulls) yield return item;
        }

        public void Clear() => branches.Clear();
    }
}
