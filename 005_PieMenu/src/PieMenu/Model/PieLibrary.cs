using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PieMenu.Model
{
    // Root object persisted to disk.
    [DataContract]
    public sealed class PieLibrary
    {
        public const int CurrentVersion = 1;

        [DataMember(Name = "version", Order = 0)]
        public int Version { get; set; } = CurrentVersion;

        [DataMember(Name = "enabled", Order = 1)]
        public bool Enabled { get; set; } = true;

        [DataMember(Name = "pies", Order = 2)]
        public List<PieDefinition> Pies { get; set; } = new List<PieDefinition>();

        // Prepares a fresh library. The data contract serializer skips the constructor
        // during deserialization, so it has to repeat it by hand.
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // Members absent from the file keep these values, so a file without "enabled" loads as
            // enabled.
            Version = CurrentVersion;
            Enabled = true;
            // A file lacking "pies" then loads with an empty list, not null.
            Pies = new List<PieDefinition>();
        }

        // Case-insensitive pie lookup by name.
        public PieDefinition Find(string name)
        {
            // Null or blank names give null. Only the query is trimmed; stored names match as
            // stored, and among duplicates the first in list order wins.
            return string.IsNullOrWhiteSpace(name)
                ? null
                : Pies.FirstOrDefault(pie =>
                    string.Equals(pie.Name, name.Trim(), System.StringComparison.OrdinalIgnoreCase));
        }

        // Independent deep copy of the whole library.
        public PieLibrary Clone()
        {
            return App.Core.PieMenuStore.DeepCopy(this);
        }
    }
}
