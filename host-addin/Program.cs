// The example that does the CAD host's part for the SmartRebar add-in: it reads the .addin manifest,
// loads the assembly it names, lays out a small project on the host's API stand-in (a level, its
// plan view, a 10 x 6 m floor), creates the command class the manifest names, calls Execute as the
// host does when the user starts the command, and prints the result and message.
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 1) { Console.WriteLine("usage: host-addin MANIFEST.addin"); return 2; }
        XElement addIn = XDocument.Load(args[0]).Root.Element("AddIn");
        string assemblyPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), (string)addIn.Element("Assembly"));
        string className = (string)addIn.Element("FullClassName");
        Console.WriteLine("add-in " + (string)addIn.Element("Name") + ": " + className + " in " + assemblyPath);

        var doc = new Document();
        var level = new Level(doc, "Level 1", 0.0);
        var plan = new ViewPlan(doc, "Level 1 plan", level);
        var outline = new CurveLoop();
        XYZ[] corners = { new XYZ(0, 0, 0), new XYZ(32.8084, 0, 0), new XYZ(32.8084, 19.685, 0), new XYZ(0, 19.685, 0) };
        for (int i = 0; i < 4; i++) outline.Append(Line.CreateBound(corners[i], corners[(i + 1) % 4]));
        new Floor(doc, level, new[] { outline });
        var app = new UIApplication(new UIDocument(doc) { ActiveView = plan });

        var command = (IExternalCommand)Assembly.LoadFrom(assemblyPath).GetType(className, true).GetConstructor(Type.EmptyTypes).Invoke(null);
        string message = string.Empty;
        Result result = command.Execute(new ExternalCommandData(app), ref message, new ElementSet());
        Console.WriteLine("result: " + result);
        Console.WriteLine("message: " + message);
        return 0;
    }
}
