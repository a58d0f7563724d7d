namespace App.Dialogs
{
    // Key material of the licence check: the licence server's public key and the digest of this assembly.
    internal static class Digests
    {
        public static string A() => Licensing.LicenseConfig.BuildKey();

        public static byte[] AssemblyDigest => Licensing.LicenseConfig.KeyBytes;
    }
}
