/*
 * Evaluated status; IsActive is true only for Secondary or PrimaryAlt.
 */
namespace App.Dialogs
{
    internal sealed class LicenseState
    {
        public Channel Status;
        public LicenseInfo License;
        public string StoredKey;
        public string Message;

        public bool IsActive => Status == Channel.Secondary || Status == Channel.PrimaryAlt;
    }
}
