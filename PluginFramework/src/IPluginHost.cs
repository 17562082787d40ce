namespace Lorvedor.PluginFramework
{
    /// <summary>
    /// The program that creates the tool windows. It hosts the main menu, so it is a module host
    /// too.
    /// </summary>
    public interface IPluginHost : IModuleHost
    {
        /// <summary>
        /// Called by a closing tool window, so the host drops it and its settings.
        /// </summary>
        void plugin_Closing(Plugin plugin);
    }
}
