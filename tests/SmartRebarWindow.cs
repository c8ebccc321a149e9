// Test stand-in for the add-in's WPF window (WPF does not run under Mono): the SmartRebar sources
// are compiled into the tests with this class in place of UI/MainWindow.xaml.cs. It keeps what the
// handler reports to the window. The WPF names the sources mention are declared empty here.
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using SmartRebar.Infrastructure;
using SmartRebar.Models;

namespace System.Windows
{
    public enum WindowState { Normal, Minimized, Maximized }
    public enum MessageBoxButton { OK }
    public enum MessageBoxImage { None }
    public static class MessageBox { }
}

namespace System.Windows.Controls { }

namespace SmartRebar.UI
{
    public class MainWindow
    {
        public MainWindow() { }
        public MainWindow(ExternalEvent externalEvent, SmartRebarExternalEventHandler handler, SmartRebarSessionState state) { }

        public List<string> Log { get; } = new List<string>();
        public Dictionary<string, string> Texts { get; } = new Dictionary<string, string>();
        public RevitOptionItem[][] GenerationTypes { get; private set; }

        public System.Windows.WindowState WindowState { get; set; }
        public event EventHandler Closed;
        public void Show() { }
        public bool Activate() { return true; }
        public void Close() { Closed?.Invoke(this, EventArgs.Empty); }

        public void AppendLog(string text) { Log.Add(text); }
        public void SetGeneratedStatus(string text) { Texts["Generated"] = text; }
        public void SetZonesStatus(string text) { Texts["Zones"] = text; }
        public void SetPreviewStatus(string text) { Texts["Preview"] = text; }
        public void SetActiveViewInfo(string text) { Texts["ActiveView"] = text; }
        public void SetSelectedSlabInfo(string text) { Texts["Slab"] = text; }

        public void SetGenerationTypes(params RevitOptionItem[][] lists) { GenerationTypes = lists; }
    }
}
