/*
 * Persists a LicenseLease as JSON in a file under the user's application-data folder. Read falls
 * back to an empty lease rather than throwing, and Write stages the JSON in a uniquely named
 * sibling file before swapping it into place.
 */
using System;
using System.IO;
using System.Text;
using App.Localization;

namespace App.Dialogs;

internal static class LeaseStorage
{
    public static string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.GetString73(), StringTable.GetString74());

    public static LicenseLease Read()
    {
        try
        {
            // A missing file, unreadable bytes or JSON that deserializes to null all yield a fresh
            // empty lease.
            if (File.Exists(FilePath)) return JsonHelper.Deserialize<LicenseLease>(File.ReadAllBytes(FilePath)) ?? new LicenseLease();
        }
        catch (Exception) { }
        return new LicenseLease();
    }

    public static void Write(LicenseLease u)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        var v = FilePath + StringTable.GetString36() + Guid.NewGuid().ToString(StringTable.GetString71()) + StringTable.GetString72();
        File.WriteAllText(v, JsonHelper.Serialize(u), new UTF8Encoding(false));
        if (File.Exists(FilePath)) File.Replace(v, FilePath, null);
        else File.Move(v, FilePath);
    }

    public static DateTime LastWriteUtc() => File.Exists(FilePath) ? File.GetLastWriteTimeUtc(FilePath) : DateTime.MinValue;
}
