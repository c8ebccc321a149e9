// The example that does the Unity host's part: it reads a run file, builds the scene objects it names
// from Assembly-CSharp (with their Inspector fields wired), sets UI values, presses buttons, gives
// input, runs the player loop of the engine stand-in and prints what came out. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Maps each run name to its GameObject, together with the children that Child makes for wired
    /// fields under keys "owner.field". The link, collide and press commands look names up here, so
    /// those names must already exist.
    /// </summary>
    static readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
    /// <summary>
    /// Maps each run name to its main component, or to the GameObject itself when none was added.
    /// Resolve starts every member path here.
    /// </summary>
    static readonly Dictionary<string, object> mains = new Dictionary<string, object>();
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
    /// <summary>
    /// Main replaces this with the run file's folder, so that Copy finds files placed beside the
    /// run file.
    /// </summary>
    static string runFolder = AppDomain.CurrentDomain.BaseDirectory;

    public static int Main(string[] args)
    {
        // A wrong argument count gives exit code 2. A run whose lines threw still returns 0,
        // because Run catches each line's exception.
        if (args.Length != 1) { Console.WriteLine("usage: host RUNFILE"); return 2; }
        runFolder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
        Run(File.ReadAllLines(args[0]));
        return 0;
    }

    public static void Run(IEnumerable<string> lines)
    {
        // Only the name tables are cleared, so a second Run cannot reach names from the first one.
        // The scene objects themselves are not removed.
        objects.Clear(); mains.Clear();
        foreach (var raw in lines)
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            // The line splits into at most three words, and the third keeps its spaces. For
            // example, "set Tool.a.b 1 2" gives "set", "Tool.a.b" and "1 2".
            var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            // A failing line is printed and the run goes on. Calls made through reflection wrap
            // their errors, so the inner exception is shown instead.
            try { Do(words[0], words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : ""); }
            catch (Exception ex) { Console.WriteLine("Exception: " + (ex is TargetInvocationException ? ex.InnerException : ex)); }
        }
    }

    static void Do(string command, string target, string rest)
    {
        switch (command)
        {
            case "object": CreateObject(target, rest); break;
            case "add": AsGameObject(Resolve(target)).AddComponent(FindType(rest)); break;
            case "cube": Cube(target); break;
            // Passing true keeps the child's world position, so its local position changes under
            // the new parent.
            case "parent": AsGameObject(Resolve(target)).transform.SetParent(AsGameObject(Resolve(rest)).transform, true); break;
            case "copy": Copy(target, rest); break;
            case "set": SetValue(target, rest); break;
            case "options": SetOptions(Resolve(target), rest.Split('|').ToList()); break;
            // The other object must be a run name or an auto-made "owner.field" key.
            case "link": Link(target, objects[rest]); break;
            case "press": Press(target, rest); break;
            case "key": HoldKey((KeyCode)Enum.Parse(typeof(KeyCode), target), rest == "" ? 1 : int.Parse(rest)); break;
            case "axis": UnityEngine.Input.SetAxis(target, Parse<float>(rest)); break;
            case "click": Click(ParseVector(target + " " + rest)); break;
            // Three numbers (rest has two words) are taken as a world point and aimed through the
            // camera. Two numbers, such as "mouse 100 200", set the screen position directly.
            case "mouse": var screen = ParseVector(target + " " + rest); if (rest.Split(' ').Length > 1) Point(screen); else UnityEngine.Input.mousePosition = screen; break;
            case "touch": UnityEngine.Input.BeginTouch(ParseVector(target + " " + rest)); EngineLoop.Frame(); break;
            case "hold": UnityEngine.Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), target)); break;
            // One frame runs after the release so that code polling input sees the key go up.
            case "release": UnityEngine.Input.Release((KeyCode)Enum.Parse(typeof(KeyCode), target)); EngineLoop.Frame(); break;
            case "frames": EngineLoop.RunFrames(int.Parse(target)); break;
            case "run": Console.WriteLine("frames run: " + EngineLoop.RunUntilIdle()); break;
            case "print": Print(); break;
            case "serve": LocalServer.Start(target); break;
            case "intfile": WriteIntFile(target, rest); break;
            // The vector after the other name is read from a single word, so it has to be written
            // with commas, such as "1,0,0".
            case "collide": EngineLoop.Collide(objects[target], objects[rest.Split(' ')[0]], ParseVector(rest.Split(' ')[1])); EngineLoop.Frame(); break;
            // The one line given here is what the next Console.In.ReadLine returns, as used by the
            // file picks of OpenSave and RequestFetcher.
            case "answer": Console.SetIn(new StringReader(target + (rest == "" ? "" : " " + rest) + "\n")); break;
            case "xlsx": WriteWorkbook(target, rest); break;
            default: throw new ArgumentException("unknown command " + command);
        }
    }

    // The small settings files the program reads: an int[] written with BinaryFormatter.
    static void WriteIntFile(string name, string values)
    {
        // The values are separated by spaces, so "3 4" writes int[] {3, 4}. The name is added to
        // persistentDataPath as it is, so it must carry its own leading separator.
        var ints = values.Split(' ').Select(int.Parse).ToArray();
        using (var file = new FileStream(Application.persistentDataPath + name, FileMode.Create))
            new BinaryFormatter().Serialize(file, ints);
    }

    // A workbook at persistentDataPath + NAME: sheets "SHEET=row;row" (a row's cells separated by ','),
    // the program's spreadsheet input that it does not write (the network's weights).
    static void WriteWorkbook(string name, string sheets)
    {
        // For example, "Weights=1,2;3,4" makes sheet Weights with rows [1,2] and [3,4]. Sheets are
        // separated by spaces, so a sheet text holds none, and a sheet without '=' throws.
        Xlsx.Write(Application.persistentDataPath + name, sheets.Split(' ').Select(s => s.Split('='))
            .Select(s => new KeyValuePair<string, string[][]>(s[0], s[1].Split(';').Select(r => r.Split(',')).ToArray())).ToList());
    }

    static Type FindType(string name)
    {
        // The engine assembly is searched first, so a name found in both assemblies resolves to
        // the engine type. A simple name or a full name both match.
        foreach (var asm in new[] { typeof(GameObject).Assembly, Assembly.Load("Assembly-CSharp") })
        {
            var t = asm.GetTypes().FirstOrDefault(x => x.Name == name || x.FullName == name);
            if (t != null) return t;
        }
        throw new ArgumentException("no type " + name);
    }

    // As a scene does: the object is built inactive, its serialized fields are filled, then it wakes.
    static void CreateObject(string name, string typeName)
    {
        // A built-in shape (Cube, Sphere, Cylinder...) comes with its mesh and collider.
        PrimitiveType shape;
        // A typeName that names a built-in shape gives a primitive. Anything else, "" included,
        // gives a bare object.
        var go = Enum.TryParse(typeName, out shape) ? GameObject.CreatePrimitive(shape) : new GameObject();
        go.name = name;
        // The object is inactive while its fields are filled, so Awake and OnEnable run only at
        // the SetActive(true) below, with the fields already set.
        go.SetActive(false);
        object main = go;
        // A primitive already has a MeshFilter, so its main stays the GameObject. Cube passes
        // "MeshFilter", which is not a shape, so it gets a MeshFilter as its main.
        if (typeName != "" && typeName != "GameObject" && go.GetComponent<MeshFilter>() == null)
        {
            main = go.AddComponent(FindType(typeName));
            // With this tag, Camera.main finds the camera, which Point depends on.
            if (main is Camera) go.tag = "MainCamera";
            Wire(main, name, 0);
        }
        objects[name] = go;
        mains[name] = main;
        go.SetActive(true);
    }

    // A box of size 1 as the engine's cube primitive holds it (its first 8 vertices in that order), with a renderer.
    static void Cube(string name)
    {
        CreateObject(name, "MeshFilter");
        var mesh = ((MeshFilter)mains[name]).mesh;
        mesh.vertices = new[] { new Vector3(.5f, -.5f, .5f), new Vector3(-.5f, -.5f, .5f), new Vector3(.5f, .5f, .5f), new Vector3(-.5f, .5f, .5f),
            new Vector3(.5f, .5f, -.5f), new Vector3(-.5f, .5f, -.5f), new Vector3(.5f, -.5f, -.5f), new Vector3(-.5f, -.5f, -.5f) };
        mesh.triangles = new[] { 0, 2, 3, 0, 3, 1, 2, 4, 5, 2, 5, 3, 4, 6, 7, 4, 7, 5, 6, 0, 1, 6, 1, 7, 1, 3, 5, 1, 5, 7, 6, 4, 2, 6, 2, 0 };
        mesh.RecalculateBounds();
        var renderer = objects[name].AddComponent<MeshRenderer>();
        renderer.material = renderer.sharedMaterial = new Material((Shader)null);
    }

    // A file beside the run file, copied to a path under persistentDataPath (its folders made).
    static void Copy(string file, string destination)
    {
        string to = Path.Combine(Application.persistentDataPath, destination);
        Directory.CreateDirectory(Path.GetDirectoryName(to));
        File.Copy(Path.Combine(runFolder, file), to, true);
    }

    static void Wire(object component, string owner, int depth)
    {
        foreach (var f in component.GetType().GetFields(Members))
        {
            bool serialized = f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
            // Value-type fields box to a non-null value and are never touched. Fields that already
            // hold a value, such as an initialized list, keep it.
            if (!serialized || f.IsInitOnly || f.IsLiteral || f.GetValue(component) != null) continue;
            var t = f.FieldType;
            object value = null;
            // A field that fits none of the cases below, such as an interface or a plain class,
            // stays null.
            if (t == typeof(string)) value = "";
            else if (t.IsArray && t.GetArrayRank() == 1) value = Array.CreateInstance(t.GetElementType(), 0);
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
            else if (t == typeof(GameObject)) value = Child(owner, f.Name);
            else if (t == typeof(Transform)) value = Child(owner, f.Name).transform;
            else if (typeof(Component).IsAssignableFrom(t)) value = WiredChild(owner, f.Name, t, depth);
            else if (typeof(UnityEngine.Object).IsAssignableFrom(t))
                value = t.GetConstructor(Members, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
            if (value != null) f.SetValue(component, value);
        }
    }

    static GameObject Child(string owner, string field)
    {
        var go = new GameObject(field);
        // The child is registered but not parented, so "Designer.InfoPanel", for example, can be
        // named by later commands while staying a root of the scene.
        objects[owner + "." + field] = go;
        return go;
    }

    // A component that the field points at; one of the program's own gets its own fields wired too.
    static Component WiredChild(string owner, string field, Type type, int depth)
    {
        var go = Child(owner, field);
        // The object stays inactive until its component is wired, so Awake sees the filled fields.
        go.SetActive(false);
        var c = go.AddComponent(type);
        // One of the program's own stands for a reference the run has not linked: it holds values
        // but does not run (its Update would act on input as a second tool).
        if (type.Assembly != typeof(GameObject).Assembly && c is Behaviour b) b.enabled = false;
        // The main component is depth 0. Program components at depths 0 and 1 get their own fields
        // filled, while those made at depth 2 do not. This stops endless nesting when two types
        // hold fields of each other.
        if (type.Assembly != typeof(GameObject).Assembly && depth < 2) Wire(c, owner + "." + field, depth + 1);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// Anything that is neither a GameObject nor a Component fails the cast and throws.
    /// </summary>
    static GameObject AsGameObject(object o) { return o as GameObject ?? ((Component)o).gameObject; }

    // NAME.member.member...: members of the object's main component, then of its GameObject and its other components.
    static object Resolve(string path)
    {
        var parts = path.Split('.');
        // A first part that is not a run name is read as a type name, so the path that follows
        // reaches static members.
        object current = mains.ContainsKey(parts[0]) ? mains[parts[0]] : FindType(parts[0]);
        foreach (var part in parts.Skip(1)) current = Read(current, part);
        return current;
    }

    static object Read(object owner, string member)
    {
        // A numeric member indexes a list or an array, as in "Tool.points.0".
        if (owner is IList items && int.TryParse(member, out int index)) return items[index];
        foreach (var o in Candidates(owner))
        {
            var f = Field(o, member);
            // A Type candidate is read with a null target, which is what static members need. On
            // each candidate, fields are tried before properties.
            if (f != null) return f.GetValue(o as Type == null ? o : null);
            var p = Property(o, member);
            if (p != null) return p.GetValue(o as Type == null ? o : null);
        }
        throw new ArgumentException("no member " + member + " on " + owner);
    }

    static FieldInfo Field(object o, string member)
    {
        return o is Type t ? t.GetField(member, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) : o.GetType().GetField(member, Members);
    }
    static PropertyInfo Property(object o, string member)
    {
        return o is Type t ? t.GetProperty(member, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) : o.GetType().GetProperty(member, Members);
    }

    // A type name stands for its static members.
    static IEnumerable<object> Candidates(object owner)
    {
        // Candidates come in this order: the owner first, then its GameObject, then the other
        // components on it. A member missing from the main component is therefore found on its
        // siblings.
        yield return owner;
        if (owner is Component || owner is GameObject)
        {
            var go = AsGameObject(owner);
            yield return go;
            foreach (var c in go.GetComponents<Component>()) if (c != owner) yield return c;
        }
    }

    static void SetValue(string path, string text)
    {
        // The path is split at its last dot, so it needs at least one dot. Otherwise Substring
        // gets a length of -1 and throws.
        int dot = path.LastIndexOf('.');
        var owner = Resolve(path.Substring(0, dot));
        string member = path.Substring(dot + 1);
        object current = Read(owner, member);
        // A member that holds a control or an object is filled the way a user types into it, as in
        // "set Designer.widthPilon 400". Plain values are written directly.
        if (current is Component || current is GameObject) { SetControl(current, text); return; }
        // Read has already thrown for a missing member, so the silent no-match path of Write is
        // never reached from here.
        Write(owner, member, text);
    }

    // A value typed into a control, the way the user fills the UI.
    static void SetControl(object target, string text)
    {
        var go = AsGameObject(target);
        // Given a GameObject, the first component that is not its Transform is taken as the
        // control.
        var control = target as Component ?? go.GetComponents<Component>().FirstOrDefault(c => !(c is Transform));
        switch (control)
        {
            case Text t: t.text = text; break;
            case TMP_Text t: t.text = text; break;
            case TMP_InputField t: t.text = text; break;
            case InputField t: t.text = text; break;
            // Only "on" or "true" turns the toggle on. Any other text turns it off.
            case Toggle t: t.isOn = text == "on" || text == "true"; break;
            case Slider s: s.value = Parse<float>(text); break;
            // The option text is matched first, and only when nothing matches is the text read as
            // an index.
            case Dropdown d: int i = d.options.FindIndex(o => o.text == text); d.value = i >= 0 ? i : int.Parse(text); break;
            case TMP_Dropdown d: int j = d.options.FindIndex(o => o.text == text); d.value = j >= 0 ? j : int.Parse(text); break;
            default: throw new ArgumentException("no control to set on " + go.name);
        }
    }

    static void SetOptions(object target, List<string> texts)
    {
        var go = AsGameObject(target);
        var d = go.GetComponent<Dropdown>();
        // A Dropdown is preferred over a TMP_Dropdown. An object with neither fails on the null.
        if (d != null) { d.ClearOptions(); d.AddOptions(texts); }
        else { var t = go.GetComponent<TMP_Dropdown>(); t.ClearOptions(); t.AddOptions(texts); }
    }

    static void Write(object owner, string member, string text)
    {
        // An element of an array or list: NAME.field.INDEX.
        if (owner is IList items && int.TryParse(member, out int index)) { var t = items.GetType(); items[index] = Convert(text, t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]); return; }
        foreach (var o in Candidates(owner))
        {
            var f = Field(o, member);
            if (f != null) { f.SetValue(o as Type == null ? o : null, Convert(text, f.FieldType)); return; }
            var p = Property(o, member);
            if (p != null) { p.SetValue(o as Type == null ? o : null, Convert(text, p.PropertyType)); return; }
        }
    }

    static void Link(string path, GameObject other)
    {
        int dot = path.LastIndexOf('.');
        var owner = Resolve(path.Substring(0, dot));
        // A field is preferred, and the property is used only when no field has that name.
        var f = owner.GetType().GetField(path.Substring(dot + 1), Members);
        var p = owner.GetType().GetProperty(path.Substring(dot + 1), Members);
        if (f == null) { p.SetValue(owner, other.GetComponent(p.PropertyType)); return; }
        var current = f.GetValue(owner);
        // GameObject and List<GameObject> fields take the object itself. Other fields take the
        // object's component of the field type, or of the list's element type.
        object value = f.FieldType == typeof(GameObject) || f.FieldType == typeof(List<GameObject>) ? (object)other
            : other.GetComponent(f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : f.FieldType);
        // A list gets the value appended, so repeated links build it up. Arrays and single fields
        // are overwritten.
        if (current is IList list && !f.FieldType.IsArray) list.Add(value); else f.SetValue(owner, value);
    }

    static void Press(string path, string argText)
    {
        int dot = path.LastIndexOf('.');
        var owner = Resolve(path.Substring(0, dot));
        string name = path.Substring(dot + 1);
        var args = argText == "" ? new string[0] : argText.Split(' ');
        // The first public method with a matching name and parameter count is taken. Type names
        // reach static methods only.
        var m = (owner as Type ?? owner.GetType()).GetMethods(owner is Type ? BindingFlags.Static | BindingFlags.Public : BindingFlags.Instance | BindingFlags.Public)
            .First(x => x.Name == name && x.GetParameters().Length == args.Length);
        // A list of objects is their run names separated by commas.
        var values = m.GetParameters().Select((p, i) => p.ParameterType == typeof(GameObject) ? objects[args[i]]
            : p.ParameterType == typeof(List<GameObject>) ? args[i].Split(',').Select(n => objects[n]).ToList() : Convert(args[i], p.ParameterType)).ToArray();
        var result = m.Invoke(owner is Type ? null : owner, values);
        // A returned IEnumerator is started as a coroutine on the owner and advanced by later
        // frames or run commands. Void methods return null and print nothing.
        if (result is IEnumerator routine && owner is MonoBehaviour mb) mb.StartCoroutine(routine);
        else if (result != null) Console.WriteLine("returned: " + result);
    }

    static void HoldKey(KeyCode key, int frames)
    {
        // "key Space 3" holds the key for three frames, releases it and runs one more frame, four
        // frames in all.
        UnityEngine.Input.Press(key);
        EngineLoop.RunFrames(frames);
        UnityEngine.Input.Release(key);
        EngineLoop.Frame();
    }

    static void Click(Vector3 world)
    {
        Point(world);
        HoldKey(KeyCode.Mouse0, 1);
    }

    // Puts the mouse over a world point, through the main camera (made if missing).
    static void Point(Vector3 world)
    {
        if (Camera.main == null) CreateObject("Main Camera", "Camera");
        var cam = Camera.main.transform;
        // For a point behind the camera, the camera is turned to look straight down along -Y
        // without being moved. The point is then in front only if it lies below the camera.
        if (Vector3.Dot(cam.forward, world - cam.position) <= 0) cam.rotation = Quaternion.Euler(90, 0, 0);
        UnityEngine.Input.mousePosition = Camera.main.WorldToScreenPoint(world);
    }

    static T Parse<T>(string text) { return (T)Convert(text, typeof(T)); }
    static Vector3 ParseVector(string text)
    {
        // Numbers are read in the invariant culture, separated by spaces or commas. A missing z is
        // 0, so "1,2" gives (1, 2, 0).
        var v = text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0f);
    }

    static object Convert(string text, Type type)
    {
        if (type == typeof(string)) return text;
        // "null" clears reference-type members, while value types go on to their own parsing.
        if (text == "null" && !type.IsValueType) return null;
        if (type.IsEnum) return Enum.Parse(type, text);
        if (type == typeof(Vector3)) return ParseVector(text);
        if (type == typeof(Vector2)) return (Vector2)ParseVector(text);
        // The three numbers are Euler angles in degrees.
        if (type == typeof(Quaternion)) return Quaternion.Euler(ParseVector(text));
        // Colors take red, green and blue, and alpha stays 1.
        if (type == typeof(Color)) { var c = ParseVector(text); return new Color(c.x, c.y, c.z); }
        if (type == typeof(LayerMask)) return (LayerMask)int.Parse(text);
        // A texture is one row of pixels: "r,g,b r,g,b ...".
        if (typeof(Texture).IsAssignableFrom(type))
        {
            var row = text.Split(' ');
            var texture = new Texture2D(row.Length, 1);
            // For example, "1,0,0 0,0,1" gives a 2x1 texture with a red pixel and then a blue one.
            // Each color is one word, so it uses commas only.
            for (int i = 0; i < row.Length; i++) texture.SetPixel(i, 0, (Color)Convert(row[i], typeof(Color)));
            return texture;
        }
        // An asset (material, sprite...) is a blank one of that name.
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            var asset = (UnityEngine.Object)(type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : FormatterServices.GetUninitializedObject(type));
            asset.name = text;
            return asset;
        }
        // An array: its elements separated by spaces; a single number N for an array of a plain
        // serializable class gives N new elements, as the Inspector's array size does.
        if (type.IsArray)
        {
            var e = type.GetElementType();
            var parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // For an array of a class, a lone number is a size: "3" gives three new elements. For
            // int[], "3" is one element of value 3.
            bool sized = parts.Length == 1 && e.IsClass && e != typeof(string) && int.TryParse(text, out int n);
            // Sized elements need a parameterless constructor, because Activator creates them
            // without arguments.
            var array = Array.CreateInstance(e, sized ? int.Parse(text) : parts.Length);
            for (int i = 0; i < array.Length; i++) array.SetValue(sized ? Activator.CreateInstance(e) : Convert(parts[i], e), i);
            return array;
        }
        // A list: as an array of its elements (a list of lists gets one element in each).
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var e = type.GetGenericArguments()[0];
            var items = (Array)Convert(text, e.MakeArrayType());
            return Activator.CreateInstance(type, items);
        }
        // Everything else is converted in the invariant culture, so "0.5" becomes a float of one
        // half.
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    // Every object of the scene with its components and mesh size, every UI value, and the files
    // under persistentDataPath.
    static void Print()
    {
        Console.WriteLine("== scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Console.WriteLine("   time scale " + Time.timeScale + ", fixed step " + Time.fixedDeltaTime + ", target frame rate " + Application.targetFrameRate
            + ", cursor " + Cursor.lockState + (Cursor.visible ? " shown" : " hidden") + ", GUI: " + string.Join(" | ", EngineLoop.GuiLabels)
            + ", instances drawn " + Graphics.instancesDrawn);
        // Only root objects are started here, and PrintObject walks down to their children.
        foreach (var go in EngineLoop.Objects.Where(g => g.transform.parent == null)) PrintObject(go, "");
        string dir = Application.persistentDataPath;
        Console.WriteLine("== files under " + dir);
        foreach (var f in Directory.GetFileSystemEntries(dir, "*", SearchOption.AllDirectories).OrderBy(f => f))
            Console.WriteLine("  " + f.Substring(dir.Length) + (File.Exists(f) ? "  " + new FileInfo(f).Length + " bytes" : "/"));
    }

    static void PrintObject(GameObject go, string indent)
    {
        var parts = new List<string>();
        foreach (var c in go.GetComponents<Component>())
        {
            // Case order matters: LineRenderer must come before Renderer, which would otherwise
            // catch it.
            switch (c)
            {
                // The scale is shown only when it differs from (1,1,1).
                case Transform t: parts.Add("at " + t.position + (t.localScale == Vector3.one ? "" : " scale " + t.localScale)); break;
                case Camera cam: parts.Add("Camera " + (cam.orthographic ? "orthographic size " + cam.orthographicSize : "perspective") + " looking " + cam.transform.forward + " background " + cam.backgroundColor); break;
                case Image i: parts.Add("Image " + (i.sprite == null ? "" : i.sprite.name + " ") + i.color); break;
                case RawImage ri: parts.Add("RawImage" + (ri.texture is Texture2D picture ? " " + picture.width + "x" + picture.height : "")); break;
                case Rigidbody r: parts.Add("Rigidbody velocity " + r.linearVelocity); break;
                case LineRenderer l: parts.Add("Line " + string.Join(" ", Enumerable.Range(0, l.positionCount).Select(i => l.GetPosition(i)))); break;
                case Light l: parts.Add("Light intensity " + l.intensity.ToString(CultureInfo.InvariantCulture) + " shadows " + l.shadows); break;
                case Renderer r: parts.Add(c.GetType().Name + " " + (r.material == null ? "" : r.material.name + " " + r.material.color)); break;
                case Text t: parts.Add("Text \"" + t.text + "\""); break;
                case TMP_Text t: parts.Add("Text \"" + t.text + "\""); break;
                case TMP_InputField t: parts.Add("Input \"" + t.text + "\""); break;
                case InputField t: parts.Add("Input \"" + t.text + "\""); break;
                case TextMesh t: parts.Add("TextMesh \"" + t.text + "\""); break;
                case Toggle t: parts.Add("Toggle " + (t.isOn ? "on" : "off")); break;
                case Slider s: parts.Add("Slider " + s.value.ToString(CultureInfo.InvariantCulture)); break;
                case Dropdown d: parts.Add("Dropdown " + d.value + " [" + string.Join("|", d.options.Select(o => o.text)) + "]"); break;
                case TMP_Dropdown d: parts.Add("Dropdown " + d.value + " [" + string.Join("|", d.options.Select(o => o.text)) + "]"); break;
                case Button b: parts.Add("Button" + (b.interactable ? "" : " (off)")); break;
                // Each triangle uses three indices, so the box from Cube, with 36 indices, shows
                // 12 triangles.
                case MeshFilter m: parts.Add("Mesh " + m.mesh.vertices.Length + " vertices " + m.mesh.triangles.Length / 3 + " triangles"); break;
                default: parts.Add(c.GetType().Name); break;
            }
        }
        // Objects switched off themselves are marked inactive. An active child under an inactive
        // parent is not marked.
        Console.WriteLine(indent + go.name + (go.activeSelf ? "" : " (inactive)") + ": " + string.Join(", ", parts));
        // Each level of children is indented two more spaces.
        foreach (Transform child in go.transform) PrintObject(child.gameObject, indent + "  ");
    }
}
