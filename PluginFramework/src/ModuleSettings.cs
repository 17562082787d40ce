namespace Lorvedor.PluginFramework
{
    /// <summary>
    /// Base of a module's settings, kept in a nested list of its tool window's settings.
    /// </summary>
    public class ModuleSettings : Settings.Settings
    {
        public ModuleSettings()
        {
            collectProperties();
        }
    }
}
