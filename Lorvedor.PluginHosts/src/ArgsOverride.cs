/*
 * Shared, static list of strings, internal to this assembly, starting empty.
 */
using System.Collections.Generic;

namespace Lorvedor.PluginHosts
{
  internal static class ArgsOverride
  {
    internal static readonly List<string> argsOverride = new List<string>();
  } // class
} // namespace
