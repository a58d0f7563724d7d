/*
 * Tracks the newest non-prerelease version from a fetched release list and decides whether an
 * update message is shown. CheckAsync downloads the JSON and hands it to ApplyReleases. That
 * method keeps the version and its creation time in static fields and in AppDomain data, and the
 * public checks reload from that data while the fields are empty.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using App.Localization;

namespace App.Dialogs;

internal static class UpdateChecker {
    public static Version LatestVersion;
    public static long LatestCreatedAt;

    public static Func<Version> CurrentVersionProvider = () => typeof(UpdateChecker).Assembly.GetName().Version;

    public static async Task CheckAsync() {
        try {
            ApplyReleases(await LicenseClient.Http.GetStringAsync(StringTable.GetString156()).ConfigureAwait(false));
        } catch (Exception) { }
    }

    internal static void ApplyReleases(string json) {
        // Releases whose version doesn't parse are dropped, and an empty or null list leaves the
        // earlier values in place.
        var latest = (JsonHelper.Deserialize<ReleaseInfo[]>(json) ?? new ReleaseInfo[0]).Where(release => !release.Prerelease && ParseVersion(release.Version) != null).OrderByDescending(release => ParseVersion(release.Version)).FirstOrDefault();
        if (latest == null) return;
        LatestVersion = ParseVersion(latest.Version);
        // A missing or unparsable date gives 0, which is never greater than the positive UpdatedAt
        // that HasValidLicense requires.
        LatestCreatedAt = DateTimeOffset.TryParse(latest.CreatedAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var created) ? created.ToUnixTimeSeconds() : 0;
        AppDomain.CurrentDomain.SetData(StringTable.GetString81(), LatestVersion + StringTable.GetString78() + LatestCreatedAt);
    }

    private static void LoadCached() {
        if (LatestVersion != null || AppDomain.CurrentDomain.GetData(StringTable.GetString81()) is not string cached) return;
        var parts = cached.Split('|');
        LatestVersion = ParseVersion(parts[0]);
        LatestCreatedAt = parts.Length>1 && long.TryParse(parts[1], out var createdAt) ? createdAt : 0;
    }

    /// <summary>
    /// Suffixes after '-' or '+' are cut off and a missing build becomes 0, so "2.1" gives 2.1.0
    /// and "2.1.3-beta" gives 2.1.3.
    /// </summary>
    private static Version ParseVersion(string text) => (text ?? StringTable.GetString5()).Split('-', '+')[0] is var core && Version.TryParse(core, out var version) ? new Version(version.Major, version.Minor, Math.Max(0, version.Build)) : null;

    public static bool IsUpdateAvailable() {
        LoadCached();
        var current = CurrentVersionProvider.Invoke();
        return LatestVersion != null && current != null && LatestVersion > new Version(current.Major, current.Minor, Math.Max(0, current.Build));
    }

    public static bool HasValidLicense(LicenseState u) {
        LoadCached();
        // True only for a license of one specific kind whose positive UpdatedAt is older than the
        // latest release's creation time.
        return (u?.License ?? null) is var v && v != null && v.Kind == StringTable.GetString45() && v.UpdatedAt>0 && LatestCreatedAt>v.UpdatedAt;
    }

    public static string BuildMessage(LicenseState u)
        => !IsUpdateAvailable() ? null : (!HasValidLicense(u) ? StringTable.GetString82() + LatestVersion + StringTable.GetString83()  : StringTable.GetString84() + LatestVersion + StringTable.GetString85() + LicenseManager.FormatDate(u.License.UpdatedAt)+ StringTable.GetString86());
}
