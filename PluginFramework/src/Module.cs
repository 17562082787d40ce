using System.Windows.Controls;
using LorvedorTofApiExt;

namespace Lorvedor.PluginFramework
{
    /// <summary>
    /// A part of a tool window (a view, a register panel) that its host can close and clone.
    /// </summary>
    public class Module : UserControl
    {
        protected readonly LorvedorTofApi lorvedorTofApi_;
        protected readonly IModuleHost moduleHost_;

        protected Module(LorvedorTofApi lorvedorTofApi, IModuleHost moduleHost)
        {
            lorvedorTofApi_ = lorvedorTofApi;
            moduleHost_ = moduleHost;
        }

        /// <summary>
        /// Releases what the module holds; the host calls it before it drops the module.
        /// </summary>
        public virtual void module_Closing()
        {
        }
    }
}
