/*
 * Machine name and last-seen time, as listed in a server reply.
 */
using System.Runtime.Serialization;

namespace App.Dialogs
{
    [DataContract]
    internal sealed class MachineEntry
    {
        [DataMember(Name = "name")] public string Name;

        [DataMember(Name = "last_seen")] public long LastSeen;
    }
}
