/*
 * Data contract for one release entry in the JSON array parsed by UpdateChecker.ApplyReleases.
 */
using System.Runtime.Serialization;

namespace App.Dialogs;

[DataContract]
internal sealed class ReleaseInfo {
    [DataMember(Name = "version")]
    public string Version;

    [DataMember(Name = "created_at")]
    public string CreatedAt;

    [DataMember(Name = "prerelease")]
    public bool Prerelease;
}
