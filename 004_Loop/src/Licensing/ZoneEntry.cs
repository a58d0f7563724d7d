/*
 * Holds one loop zone: its paired input and output components, its place among nested zones, the
 * objects and params it covers, and the error messages collected for it. An entry is valid only
 * while no errors are recorded.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Loop.Components;
using Loop.Core.Graph;

namespace Licensing
{
    internal sealed class ZoneEntry
    {
        public LoopInputComponent InputComponent;
        public LoopOutputComponent OutputComponent;
        public ZoneInfo Info;
        public ZoneEntry Parent;
        public IGH_ActiveObject[] ActiveObjects;
        public IGH_Param[] Parameters;
        public IGH_DocumentObject[] DocumentObjects;

        public bool IsValid => Errors.Count == 0;

        /// <summary>
        /// Both arrays must be assigned before this is called, because they are iterated without a
        /// null check.
        /// </summary>
        public void ClearData()
        {
            foreach (var obj in ActiveObjects)
                obj.ClearData();
            foreach (var param in Parameters)
                param.ClearData();
        }

        public readonly List<ZoneEntry> Children = new List<ZoneEntry>();
        public List<string> Errors = new List<string>();
    }
}
