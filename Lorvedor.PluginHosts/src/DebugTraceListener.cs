/*
 * Trace listener that ignores Write and, on WriteLine, breaks into the debugger for every message
 * except two binding messages matched by prefix.
 */
using System;
using System.Diagnostics;
using System.Linq;


namespace Lorvedor.PluginHosts
{
  public class DebugTraceListener : TraceListener
  {
    public override void Write(string message)
    {
      ;
    } // Write
    
    public override void WriteLine(string message)
    {
      if (message.StartsWith("Cannot get 'Item[]' value (type 'ValidationError') from '(Validation.Errors)'"))
        return;

      if (message.StartsWith("Cannot find source for binding with reference 'RelativeSource FindAncestor, AncestorType='System.Windows.Controls.ItemsControl', AncestorLevel='1''."))
        return;

      // Every other line stops execution here.
      Debugger.Break();      
    } // WriteLine
  } // class
} // namespace
