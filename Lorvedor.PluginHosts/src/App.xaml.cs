using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Windows;
using Lorvedor.PluginFramework;
using System.Windows.Controls;

namespace Lorvedor.PluginHosts
{
  public class App : Application
  {
    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);
    }


    [Conditional("DEBUG")]
    private void setup()
    {
      PresentationTraceSources.Refresh();
      PresentationTraceSources.DataBindingSource.Listeners.Add(new ConsoleTraceListener());
      PresentationTraceSources.DataBindingSource.Listeners.Add(new DebugTraceListener());
      PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Warning;
    }


    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
      base.StartupUri = new Uri(
                          "CyveTro.xaml",
                          UriKind.Relative
      );
    }


    [STAThread]
    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public static void Main()
    {
      App app = new App();

      app.InitializeComponent();
      app.Run();
    }
  }
}
