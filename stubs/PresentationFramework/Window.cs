// Stand-in for WPF's PresentationFramework (not WPF itself), for running the add-in under Mono,
// which has no WPF: only the types and members that SmartRebarCommand and the handler reference,
// so that their classes load. It shows nothing. On Windows the real WPF is loaded instead.
using System;

namespace System.Windows
{
    public enum WindowState { Normal, Minimized, Maximized }

    public class Window
    {
        public WindowState WindowState { get; set; }
        public event EventHandler Closed;
        public void Show() { throw new PlatformNotSupportedException("WPF windows do not run here."); }
        public bool Activate() { return false; }
        public void Close() { Closed?.Invoke(this, EventArgs.Empty); }
    }
}

namespace System.Windows.Controls
{
    // The types of the window's named controls (fields of MainWindow).
    public class Button { }
    public class CheckBox { }
    public class ComboBox { }
    public class ItemsControl { }
    public class RichTextBox { }
    public class TextBox { }
}
