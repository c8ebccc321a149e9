/*
 * Revit command that opens one modeless tool window, or brings the open one forward. Static fields
 * keep the window, its event handler, the external event and the session state alive between
 * command runs. All four are created together and cleared together, whether the runtime check
 * fails or the window closes. The handler's runtime check runs before every show or refocus, and a
 * failure cancels the command with the handler's message.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SmartRebar.Infrastructure;
using SmartRebar.UI;
using System;

namespace SmartRebar.Commands
{
    [Transaction(TransactionMode.Manual)]
    public class SmartRebarCommand : IExternalCommand
    {
        /// <summary>
        /// Non-null only while a window is open, so it marks whether a session already exists.
        /// </summary>
        private static MainWindow _window;
        private static SmartRebarExternalEventHandler _handler;
        private static ExternalEvent _externalEvent;
        private static SmartRebarSessionState _state;

        public Result Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            try
            {
                if (_window != null)
                {
                    // The runtime check runs again on refocus. If it fails, the open window is
                    // closed and the whole session is dropped so the next run starts fresh.
                    if (_handler != null && !_handler.EnsureRuntimeReady(true, out string runtimeMessageOnFocus))
                    {
                        message = runtimeMessageOnFocus;
                        // Errors from Close are swallowed so the reset below still runs.
                        try { _window.Close(); } catch { }

                        _window = null;
                        _handler = null;
                        _externalEvent = null;
                        _state = null;

                        return Result.Cancelled;
                    }

                    if (_window.WindowState == System.Windows.WindowState.Minimized)
                        _window.WindowState = System.Windows.WindowState.Normal;

                    _window.Activate();
                    return Result.Succeeded;
                }

                _state = new SmartRebarSessionState();
                _handler = new SmartRebarExternalEventHandler(_state);

                if (!_handler.EnsureRuntimeReady(true, out string runtimeMessage))
                {
                    message = runtimeMessage;
                    _window = null;
                    _handler = null;
                    _externalEvent = null;
                    _state = null;
                    return Result.Cancelled;
                }

                // The external event is created only after the check passes. The handler gets the
                // window so that work it runs in Revit's API context can reach the UI.
                _externalEvent = ExternalEvent.Create(_handler);
                _window = new MainWindow(_externalEvent, _handler, _state);
                _handler.SetWindow(_window);

                // Clearing the statics on close makes the next run build a new session instead of
                // activating a closed window.
                _window.Closed += (s, e) =>
                {
                    _window = null;
                    _handler = null;
                    _externalEvent = null;
                    _state = null;
                };

                _window.Show();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Any exception is passed back to Revit through message with Result.Failed.
                message = ex.Message;
                return Result.Failed;
            }
        }
    }
}
