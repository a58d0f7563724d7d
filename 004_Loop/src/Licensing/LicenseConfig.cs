/*
 * Groups licence settings as constants and fields: a server address, key bytes, an expiry time and
 * whether a licence is required. It also has a method that packs pairs of 64-bit words into a byte
 * buffer and returns that buffer as Base64.
 */
using System;

namespace Licensing;

internal static class LicenseConfig {
    public const string LicenseServerUrl = "https://license-server.example";

    public static string BuildKey() {
        var bytes = new byte[72];
        // placeholder key material
        WriteWord(bytes, 0, 0x0UL, 0x0UL);
        WriteWord(bytes, 8, 0x0UL, 0x0UL);
        WriteWord(bytes, 16, 0x0UL, 0x0UL);
        WriteWord(bytes, 24, 0x0UL, 0x0UL);
        WriteWord(bytes, 32, 0x0UL, 0x0UL);
        WriteWord(bytes, 40, 0x0UL, 0x0UL);
        WriteWord(bytes, 48, 0x0UL, 0x0UL);
        WriteWord(bytes, 56, 0x0UL, 0x0UL);
        WriteWord(bytes, 64, 0x0UL, 0x0UL);
        // Only the first 65 of the 72 bytes written are encoded, which gives 88 Base64 characters
        // ending in a single padding character.
        return Convert.ToBase64String(bytes, 0, 65);
    }

    /// <summary>
    /// XORs the two words and stores the result low byte first in z[aa] to z[aa+7]. For example, a
    /// combined value of 0x0102 gives 0x02, 0x01 and then six zero bytes. aa must leave eight bytes
    /// of room, or the write throws.
    /// </summary>
    private static void WriteWord(byte[] z, int aa, ulong ab, ulong ac) {
        ab ^= ac;
        for (int ad = 0; ad < 8; ad++) {
            z[aa + ad] = (byte)(ab >> 8 * ad);
        }
    }

    // placeholder key bytes
    public static readonly byte[] KeyBytes = new byte[32];

    public const long ExpiryUnixTime = 1_792_713_600;
    public const bool RequiresLicence = true;
}
