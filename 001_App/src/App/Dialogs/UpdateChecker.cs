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

    internal static void ApplyReleases(string u) {
        var v = (JsonHelper.Deserialize<ReleaseInfo[]>(u) ?? new ReleaseInfo[0]).Where(w => !w.Prerelease && ParseVersion(w.Version) != null).OrderByDescending(w => ParseVersion(w.Version)).FirstOrDefault();
        if (v == null) return;
        LatestVersion = ParseVersion(v.Version);
        LatestCreatedAt = DateTimeOffset.TryParse(v.CreatedAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var s) ? s.ToUnixTimeSeconds() : 0;
        AppDomain.CurrentDomain.SetData(StringTable.GetString81(), LatestVersion + StringTable.GetString78() + LatestCreatedAt);
    }

    private static void LoadCached() {
        if (LatestVersion != null || AppDomain.CurrentDomain.GetData(StringTable.GetString81()) is not string u) return;
        var v = u.Split('|');
        LatestVersion = ParseVersion(v[0]);
        LatestCreatedAt = v.Length>1 && long.TryParse(v[1], out var w) ? w : 0;
    }

    private static Version ParseVersion(string u) => (u ?? StringTable.GetString5()).Split('-', '+')[0] is var v && Version.TryParse(v, out var w) ? new Version(w.Major, w.Minor, Math.Max(0, w.Build)) : null;

    public static bool IsUpdateAvailable() {
        LoadCached();
        var u = CurrentVersionProvider.Invoke();
        return LatestVersion != null && u != null && LatestVersion > new Version(u.Major, u.Minor, Math.Max(0, u.Build));
    }

    public static bool HasValidLicense(LicenseState u) {
        LoadCached();
        return (u?.License ?? null) is var v && v != null && v.Kind == StringTable.GetString45() && v.UpdatedAt>0 && LatestCreatedAt>v.UpdatedAt;
    }

    public static string BuildMessage(LicenseState u)
        => !IsUpdateAvailable() ? null : (!HasValidLicense(u) ? StringTable.GetString82() + LatestVersion + StringTable.GetString83()  : StringTable.GetString84() + LatestVersion + StringTable.GetString85() + LicenseManager.FormatDate(u.License.UpdatedAt)+ StringTable.GetString86());
}
