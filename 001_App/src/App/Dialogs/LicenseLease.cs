/*
 * Data contract for the stored lease: fields still at null or zero are left out of the JSON
 * because EmitDefaultValue is false, and they read back as those defaults.
 */
using System.Runtime.Serialization;

namespace App.Dialogs;

[DataContract]
internal sealed class LicenseLease {
    [DataMember(Name = "key", EmitDefaultValue = false)]
    public string Key;

    [DataMember(Name = "lease", EmitDefaultValue = false)]
    public string Lease;

    [DataMember(Name = "trialEnd", EmitDefaultValue = false)]
    public long TrialEnd;

    [DataMember(Name = "problem", EmitDefaultValue = false)]
    public string Problem;

    [DataMember(Name = "checked", EmitDefaultValue = false)]
    public long Checked;
}
