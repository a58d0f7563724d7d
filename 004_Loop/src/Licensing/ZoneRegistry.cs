/*
 * Keeps the list of zone entries and maps each zone's input and output component to its entry, so
 * that either component resolves to the same zone.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace Licensing
{
    internal sealed class ZoneRegistry
    {
        public int Revision;

        public ZoneEntry FindZone(IGH_DocumentObject obj)
        {
            // A null object, or one that belongs to no registered zone, yields null.
            if (obj == null || !byComponent.TryGetValue(obj, out var zone))
                return null;
            return zone;
        }

        internal void AddZone(ZoneEntry zone)
        {
            Zones.Add(zone);
            // Both components are keyed to the entry, and a later zone with the same component
            // overwrites the earlier mapping.
            byComponent[zone.InputComponent] = zone;
            byComponent[zone.OutputComponent] = zone;
        }

        public readonly List<ZoneEntry> Zones = new List<ZoneEntry>();
        private readonly Dictionary<IGH_DocumentObject, ZoneEntry> byComponent = new Dictionary<IGH_DocumentObject, ZoneEntry>();
    }
}
