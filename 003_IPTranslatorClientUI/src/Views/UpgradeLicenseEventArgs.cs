/*
 * Carries the upgrade URI string for a license upgrade event.
 */
namespace IPTranslator.Client.UI.Views
{
    public class UpgradeLicenseEventArgs
    {
        public string UpgradeUri { get; }

        public UpgradeLicenseEventArgs(string upgradeUri)
        {
            UpgradeUri = upgradeUri;
        }
    }
}
