/*
 * Request body posted to the license server for each lease call.
 */
using System.Runtime.Serialization;

namespace App.Dialogs
{
    [DataContract]
    internal sealed class LeaseRequest
    {
        /// <summary>
        /// Null key or name is left out of the JSON, while machine is always written.
        /// </summary>
        [DataMember(Name = "key", EmitDefaultValue = false)]
        public string Key;

        [DataMember(Name = "machine")] public string Machine;

        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name;
    }
}
