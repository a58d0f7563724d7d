/*
 * Derives a machine identifier from a value in the 64-bit LocalMachine registry view, or from
 * machine and user names when that value is absent. The value is trimmed, lowercased, prefixed and
 * hashed with SHA-256, and the bytes are formatted one by one. The result is cached after the
 * first call.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using App.Localization;

namespace App.Dialogs;

internal static class MachineId
{
    private static string cachedId;

    public static string Current() => cachedId ??= Compute();

    public static string MachineName() => Environment.MachineName;

    private static string Compute()
    {
        string v = null;
        try
        {
            using var u = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var w = u.OpenSubKey(StringTable.GetString75());
            v = w?.GetValue(StringTable.GetString76()) as string;
        }
        catch (Exception) { }
        // A registry exception, a missing key or an empty value all lead here, so Compute does not
        // throw on registry failures.
        if (string.IsNullOrEmpty(v)) v = StringTable.GetString77() + Environment.MachineName + StringTable.GetString78() + Environment.UserName;
        return Sha256Hex(StringTable.GetString79() + v.Trim().ToLowerInvariant());
    }

    public static string Sha256Hex(string u)
    {
        using var v = SHA256.Create();
        var ab = v.ComputeHash(Encoding.UTF8.GetBytes(u));
        var w = new StringBuilder(64);
        foreach (var z in ab) w.Append(z.ToString(StringTable.GetString80()));
        return w.ToString();
    }
}
