namespace NORBETRA.Configurator.ConfiguratorWizard
{
    /// <summary>
    /// The wizard's pages: the home page with the connected devices, the offline hardware groups
    /// and the configuration versions of one group.
    /// </summary>
    public enum ConfiguratorWizardViews
    {
        Home,
        OfflineGroup,
        Offline
    }
}
