namespace Lorvedor.PluginFramework.Enums
{
    /// <summary>
    /// The mode the whole program is in, shared by the host and every tool window.
    /// </summary>
    public enum ProgramMode
    {
        /// <summary>
        /// Neither configuring nor analysing a region.
        /// </summary>
        normal = 0,
        /// <summary>
        /// The host shows its log and connection settings.
        /// </summary>
        configModule,
        /// <summary>
        /// A region of interest is chosen and its statistics are shown.
        /// </summary>
        Roi,
    }
}
