/*
 * A named, typed zone port whose id stays fixed for its lifetime while its name and kind can
 * change, giving each port a stable identity across renames.
 */
using System;

namespace Loop.Zone {
    public sealed class StateItem {
        private readonly Guid _id;
        private string _name;
        private ItemKind _kind;

        public StateItem(string name, ItemKind kind = ItemKind.Generic, Guid id = default) {
            _id = id == Guid.Empty ? Guid.NewGuid() : id;
            Name = string.IsNullOrWhiteSpace(name) ? "Input" : name;
            Kind = kind;
        }

        public Guid Id => _id;
        public string Name { get => _name; set => _name = value; }
        public ItemKind Kind { get => _kind; set => _kind = value; }

        /// <summary>
        /// The copy shares the id, so original and clone count as the same port.
        /// </summary>
        public StateItem Clone() => new StateItem(Name, Kind, Id);

        public override string ToString() {
            return Name + " : " + Kind;
        }
    }
}
