using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace PieMenu.Model
{
    // One pie: a named set of item groups around a trigger.
    [DataContract]
    public sealed class PieDefinition
    {
        private string trigger;
        private PieArrangement layout;

        // Pie name, shown in warnings and used to look the pie up.
        [DataMember(Name = "name", Order = 0)]
        public string Name { get; set; } = "Untitled pie";

        // Trigger chord.
        [DataMember(Name = "trigger", Order = 1, EmitDefaultValue = false)]
        public string Trigger
        {
            get { return trigger; }
            set { trigger = value; }
        }

        // Per-pie enabled flag.
        [DataMember(Name = "enabled", Order = 2)]
        public bool Enabled { get; set; } = true;

        // Layout arrangement as the serialised word.
        [DataMember(Name = "layout", Order = 3, EmitDefaultValue = false)]
        private string LayoutName
        {
            get
            {
                return Layout == PieArrangement.Auto
                    ? null
                    : Layout.ToString().ToLowerInvariant();
            }
            set
            {
                PieArrangement parsed;
                Layout = Enum.TryParse(value ?? string.Empty, ignoreCase: true, out parsed)
                    ? parsed
                    : PieArrangement.Auto;
            }
        }

        // Item groups.
        [DataMember(Name = "groups", Order = 4)]
        public List<PieGroup> Groups { get; set; } = new List<PieGroup>();

        // Prepares an empty, enabled pie with no groups. The data contract
        // serializer overwrites every member when a pie is deserialized.
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Name = "Untitled pie";
            Enabled = true;
            Groups = new List<PieGroup>();
        }

        // The arrangement as stored. Automatic is a valid value, not an absent one.
        public PieArrangement Layout
        {
            get { return layout; }
            set { layout = value; }
        }

        // Trigger chord as key flags, or None when the trigger cannot be parsed.
        public Keys TriggerChord
        {
            get
            {
                Keys chord;
                return App.Core.KeyChords.TryParseChord(Trigger, out chord) ? chord : Keys.None;
            }
        }

        // Arrangement actually drawn and accepted. Automatic picks the circle when every
        // group is plain and the columns otherwise.
        public PieArrangement ResolvedLayout
        {
            get
            {
                if (Layout != PieArrangement.Auto)
                {
                    return Layout;
                }

                bool plain = Groups.Count > 0 && Groups.All(group => group.IsPlain);
                return plain ? PieArrangement.Circle : PieArrangement.Columns;
            }
        }

        // The group at a slot, or null when the sector is free.
        public PieGroup GroupAt(PieDirection direction)
        {
            return Groups.FirstOrDefault(group => group.Slot == direction);
        }
    }
}
