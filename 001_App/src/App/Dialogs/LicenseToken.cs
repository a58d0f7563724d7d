/*
 * Checks a signed license token and returns its payload as a LicenseInfo, or null on any failure.
 * A token is a base64url payload and a base64url signature joined by the first dot. The public key
 * is base64 of a 65-byte uncompressed P-256 point: a 0x04 prefix, then 32-byte X and Y. The
 * signature is 64 raw bytes and is checked with ECDSA over SHA-256 before the payload JSON is
 * parsed.
 */
using System;
using System.Security.Cryptography;
using App.Localization;

namespace App.Dialogs
{
    internal static class LicenseToken
    {
        public static LicenseInfo ParseLicense(string token, string publicKey)
        {
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(publicKey))
                return null;

            int dot = token.IndexOf('.');
            // Rejects a token with no dot or with an empty part on either side.
            if (dot <= 0 || dot == token.Length - 1)
                return null;

            try
            {
                var payload = DecodeBase64Url(token.Substring(0, dot));
                var signature = DecodeBase64Url(token.Substring(dot + 1));
                var point = Convert.FromBase64String(publicKey);

                // Accepts only an uncompressed point and a signature of 64 bytes (r and s of 32
                // bytes each).
                if (point.Length != 65 || point[0] != 4 || signature.Length != 64)
                    return null;

                var parameters = new ECParameters
                {
                    Curve = ECCurve.NamedCurves.nistP256,
                    Q = new ECPoint
                    {
                        X = Slice(point, 1, 32),
                        Y = Slice(point, 33, 32)
                    }
                };

                using (ECDsa ecdsa = ECDsa.Create(parameters))
                {
                    // The JSON is parsed only after the signature over the raw payload bytes is
                    // verified.
                    if (!ecdsa.VerifyData(payload, signature, HashAlgorithmName.SHA256))
                        return null;
                }

                return JsonHelper.Deserialize<LicenseInfo>(payload);
            }

            catch (Exception)
            {
                return null;
            }
        }
        
        
        private static byte[] Slice(byte[] source, int offset, int count)
        {
            var result = new byte[count];
            Buffer.BlockCopy(source, offset, result, 0, count);
            return result;
        }

        public static byte[] DecodeBase64Url(string text)
        {
            text = text.Replace('-', '+').Replace('_', '/');
            // Appends a suffix for remainders of 2 or 3. Text with remainder 0 or 1 goes to the
            // decoder unchanged.
            switch (text.Length % 4)
            {
                case 2: text += StringTable.GetString29(); break;
                case 3: text += StringTable.GetString30(); break;
            }
            return Convert.FromBase64String(text);
        }
    }
}
