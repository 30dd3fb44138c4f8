namespace BetterCamera
{
    /// <summary>
    /// Tags a setting for a configuration manager; IsAdminOnly marks one that only a server admin
    /// may change.
    /// </summary>
    internal sealed class ConfigurationManagerAttributes
    {
        public bool? IsAdminOnly;
    }
}
