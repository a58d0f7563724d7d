/*
 * Holds the server's reply to a lease call, or a failure built locally.
 */
using System.Runtime.Serialization;
using App.Localization;

namespace App.Dialogs
{
    [DataContract]
    internal sealed class LeaseResponse
    {
        [DataMember(Name = "ok")] public bool Ok;

        [DataMember(Name = "lease")] public string Lease;

        [DataMember(Name = "end")] public long End;

        [DataMember(Name = "error")] public string Error;

        [DataMember(Name = "message")] public string Message;

        [DataMember(Name = "machines")] public MachineEntry[] Machines;

        /// <summary>
        /// Not a data member, so it is never read from JSON and is set only in code.
        /// </summary>
        public bool Retryable;

        /// <summary>
        /// Leaves Ok false and marks the failure as retryable.
        /// </summary>
        public static LeaseResponse ErrorResult(string message) => new LeaseResponse
        {
            Retryable = true,
            Error = StringTable.GetString67(),
            Message = message
        };
    }
}
