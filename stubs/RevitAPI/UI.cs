// Stand-in for the CAD host's API (Revit), not the host itself: the command and external-event
// plumbing, the UI application and document, picking (scripted: the user's clicks are queued by
// the host or a test) and TaskDialog, which prints to the console.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>The user cancelled (Esc) an interactive operation.</summary>
    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    /// <summary>Raise runs the handler with the running application, as the host does when idle.</summary>
    public class ExternalEvent
    {
        readonly IExternalEventHandler handler;
        ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            if (UIApplication.Running == null) throw new InvalidOperationException("No application is running.");
            return new ExternalEvent(handler);
        }

        public ExternalEventRequest Raise()
        {
            handler.Execute(UIApplication.Running);
            return ExternalEventRequest.Accepted;
        }
    }

    public class UIApplication
    {
        internal static UIApplication Running { get; private set; }

        public UIApplication(UIDocument activeUIDocument)
        {
            ActiveUIDocument = activeUIDocument;
            Running = this;
        }

        public UIDocument ActiveUIDocument { get; }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; } = new Autodesk.Revit.UI.Selection.Selection();

        public View ActiveView
        {
            get { return Document.ActiveView; }
            set { Document.ActiveView = value; }
        }
    }

    public enum TaskDialogResult { None, Ok, Cancel }

    public static class TaskDialog
    {
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine("[TaskDialog] " + title + ": " + mainInstruction);
            return TaskDialogResult.Ok;
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        /// <summary>The elements the user will click, in order (set by the host or a test).</summary>
        public Queue<Element> UserClicks { get; } = new Queue<Element>();

        /// <summary>
        /// Takes the user's next click on an element the filter allows; clicks on other elements do
        /// not pick. With no such click left the user has pressed Esc.
        /// </summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            Console.WriteLine("[Pick] " + statusPrompt);
            while (UserClicks.Count > 0)
            {
                Element e = UserClicks.Dequeue();
                var reference = new Reference(e);
                if (selectionFilter == null || (selectionFilter.AllowElement(e) && selectionFilter.AllowReference(reference, null)))
                    return reference;
            }
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
        }
    }
}
