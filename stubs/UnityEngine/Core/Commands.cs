// Stand-in for what a user does to the engine's window: the start's commands, one a line (DESIGN.md,
// "The start's input"): a click runs the method the scene wires to it, typing fills a field, and `?` shows
// what the screen shows. Commands run between frames; the loop quits at the end of the input.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class CommandRunner
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        // Loads the scene, then runs frames and the input's commands until the input ends or the app quits.
        public static void Run(string scene, TextReader input)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();
            PlayerLoop.LoadScene(scene);
            float waitUntil = 0;
            while (!PlayerLoop.QuitRequested)
            {
                PlayerLoop.RunUntil(() => false, 0);
                if (Time.realtimeSinceStartup < waitUntil) continue;
                if (lines.TryTake(out string command, 15))
                {
                    string trimmed = command.Trim();
                    if (trimmed.StartsWith("wait ")) waitUntil = Time.realtimeSinceStartup + float.Parse(trimmed.Substring(5), CultureInfo.InvariantCulture);
                    else Execute(trimmed);
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
            }
            PlayerLoop.Shutdown();
        }

        // Runs one command; a `?` gives the value it prints.
        public static string Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return null;
            try
            {
                if (line.StartsWith("?"))
                {
                    string shown = Show(Evaluate(line.Substring(1).Trim()));
                    Console.Out.WriteLine("= " + shown);
                    Console.Out.Flush();
                    return shown;
                }
                if (line.StartsWith("click ")) Click(Evaluate(line.Substring(6).Trim()));
                else if (line.StartsWith("key ")) Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), line.Substring(4).Trim(), true));
                else if (line.StartsWith("answer ")) StandInDialog.Answers.Enqueue(line.Substring(7));
                else if (line == "answer") StandInDialog.Answers.Enqueue("");
                else if (line.StartsWith("wait ")) PlayerLoop.Run(float.Parse(line.Substring(5), CultureInfo.InvariantCulture));
                else if (line.StartsWith("scene ")) PlayerLoop.LoadScene(line.Substring(6).Trim());
                else if (line == "quit") Application.Quit();
                else if (AssignmentAt(line) is int at && at > 0) Assign(line.Substring(0, at).Trim(), line.Substring(at + 1).TrimStart(' '));
                else Evaluate(line);
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                Debug.LogError("command '" + line + "': " + inner.GetType().Name + ": " + inner.Message);
            }
            return null;
        }

        // The '=' of an assignment, outside parentheses and quotes.
        static int? AssignmentAt(string line)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"') quoted = !quoted;
                else if (!quoted && (c == '(' || c == '[')) depth++;
                else if (!quoted && (c == ')' || c == ']')) depth--;
                else if (!quoted && depth == 0 && c == '=') return i;
            }
            return null;
        }

        /// <summary>
        /// A click calls onClick directly, or flips isOn, without going through the EventSystem. No
        /// pointer events reach the control, and nothing drawn above it can catch the click, unlike
        /// a click in Unity's window.
        /// </summary>
        static void Click(object target)
        {
            switch (target)
            {
                case Button button:
                    if (button.IsInteractable()) button.onClick.Invoke();
                    else Debug.LogWarning("click: " + button.name + " is not active and interactable");
                    break;
                case Toggle toggle:
                    if (toggle.IsInteractable()) toggle.isOn = !toggle.isOn;
                    break;
                case GameObject go when go.GetComponent<Button>() is Button b:
                    Click(b);
                    break;
                default:
                    throw new ArgumentException("not a button or a toggle: " + target);
            }
        }

        // Types into an input field (onValueChanged, then onEndEdit), sets a toggle, slider or dropdown (its
        // event fires), or sets a plain field or property.
        static void Assign(string path, string text)
        {
            List<Segment> segments = Parse(path);
            object current = Walk(segments, segments.Count - 1, out Type staticType);
            Segment last = segments[segments.Count - 1];
            object value = Get(current, staticType, last);
            switch (value)
            {
                case TMP_InputField tmp:
                    tmp.text = text;
                    tmp.onEndEdit.Invoke(tmp.text);
                    return;
                case InputField field:
                    field.text = text;
                    field.onEndEdit.Invoke(field.text);
                    return;
                case Toggle toggle:
                    toggle.isOn = bool.Parse(text);
                    return;
                case Slider slider:
                    slider.value = float.Parse(text, CultureInfo.InvariantCulture);
                    return;
                case Dropdown dropdown:
                    dropdown.value = ParseInt(text);
                    return;
                case TMP_Dropdown tmpDropdown:
                    tmpDropdown.value = ParseInt(text);
                    return;
                case Text label:
                    label.text = text;
                    return;
                case TMP_Text tmpLabel:
                    tmpLabel.text = text;
                    return;
            }
            Type type = current?.GetType() ?? staticType;
            MemberInfo member = type.GetField(last.Name, Members) ?? (MemberInfo)type.GetProperty(last.Name, Members);
            if (member is FieldInfo f) f.SetValue(current, Convert(text, f.FieldType));
            else if (member is PropertyInfo p) p.SetValue(current, Convert(text, p.PropertyType));
            else throw new MissingMemberException(type.Name, last.Name);
        }

        static int ParseInt(string text) => int.Parse(text, CultureInfo.InvariantCulture);

        static string Show(object value)
        {
            switch (value)
            {
                case null: return "null";
                case TMP_Text tmp: return tmp.text;
                case Text text: return text.text;
                case TMP_InputField tmpField: return tmpField.text;
                case InputField field: return field.text;
                case Toggle toggle: return toggle.isOn ? "True" : "False";
                case Slider slider: return slider.value.ToString(CultureInfo.InvariantCulture);
                case TMP_Dropdown tmpDropdown: return tmpDropdown.value.ToString(CultureInfo.InvariantCulture);
                case Dropdown dropdown: return dropdown.value.ToString(CultureInfo.InvariantCulture);
                case GameObject go: return go.activeSelf ? "True" : "False";
                case Component c: return c.gameObject != null && c.gameObject.activeSelf ? "True" : "False";
                case string s: return s;
                case float f: return f.ToString(CultureInfo.InvariantCulture);
                case double d: return d.ToString(CultureInfo.InvariantCulture);
                case IDictionary dictionary: return "{" + string.Join(", ", dictionary.Keys.Cast<object>().Select(k => k + ": " + Show(dictionary[k]))) + "}";
                case IEnumerable list: return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
            }
            return value.ToString();
        }

        sealed class Segment
        {
            public string Name;
            public List<string> Arguments;
            public List<int> Indexes = new List<int>();
        }

        static List<Segment> Parse(string path)
        {
            var segments = new List<Segment>();
            int i = 0;
            while (i < path.Length)
            {
                int start = i;
                while (i < path.Length && (char.IsLetterOrDigit(path[i]) || path[i] == '_')) i++;
                var segment = new Segment { Name = path.Substring(start, i - start) };
                if (segment.Name.Length == 0) throw new FormatException("expected a name at " + start + " in " + path);
                if (i < path.Length && path[i] == '(')
                {
                    int close = Closing(path, i, '(', ')');
                    segment.Arguments = SplitArguments(path.Substring(i + 1, close - i - 1));
                    i = close + 1;
                }
                while (i < path.Length && path[i] == '[')
                {
                    int close = Closing(path, i, '[', ']');
                    segment.Indexes.Add(ParseInt(path.Substring(i + 1, close - i - 1).Trim()));
                    i = close + 1;
                }
                segments.Add(segment);
                if (i < path.Length)
                {
                    if (path[i] != '.') throw new FormatException("expected '.' at " + i + " in " + path);
                    i++;
                }
            }
            return segments;
        }

        static int Closing(string text, int open, char opening, char closing)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = open; i < text.Length; i++)
            {
                if (text[i] == '"') quoted = !quoted;
                else if (!quoted && text[i] == opening) depth++;
                else if (!quoted && text[i] == closing && --depth == 0) return i;
            }
            throw new FormatException("unclosed " + opening + " in " + text);
        }

        static List<string> SplitArguments(string text)
        {
            var arguments = new List<string>();
            if (text.Trim().Length == 0) return arguments;
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i < text.Length)
                {
                    char c = text[i];
                    if (c == '"') quoted = !quoted;
                    if (quoted) continue;
                    if (c == '(' || c == '[') depth++;
                    if (c == ')' || c == ']') depth--;
                    if (c != ',' || depth > 0) continue;
                }
                string argument = text.Substring(start, i - start).Trim();
                if (argument.Length >= 2 && argument[0] == '"' && argument[argument.Length - 1] == '"') argument = argument.Substring(1, argument.Length - 2);
                arguments.Add(argument);
                start = i + 1;
            }
            return arguments;
        }

        static object Evaluate(string path)
        {
            List<Segment> segments = Parse(path);
            object current = Walk(segments, segments.Count - 1, out Type staticType);
            return Get(current, staticType, segments[segments.Count - 1]);
        }

        // Finds the scene's component of the first segment's type, then follows the segments before `count`.
        static object Walk(List<Segment> segments, int count, out Type staticType)
        {
            Segment first = segments[0];
            Type type = FindType(first.Name) ?? throw new ArgumentException("no type named " + first.Name);
            if (typeof(Component).IsAssignableFrom(type) && FindComponent(type) is null) type = SceneType(first.Name) ?? type;
            staticType = null;
            object current;
            if (typeof(Component).IsAssignableFrom(type) && FindComponent(type) is Component c)
            {
                current = c;
            }
            else if (typeof(Component).IsAssignableFrom(type) && type.GetField("instance", Members) == null && type.GetProperty("instance", Members) == null)
            {
                throw new ArgumentException("the scene holds no " + first.Name);
            }
            else
            {
                current = null;
                staticType = type;
            }
            if (first.Arguments != null || first.Indexes.Count > 0) throw new FormatException("a path starts with a type name");
            if (segments.Count == 1) return current;
            for (int i = 1; i < count; i++)
            {
                current = Get(current, staticType, segments[i]);
                staticType = null;
                if (current == null) throw new NullReferenceException(segments[i].Name + " is null");
            }
            if (count == 0) throw new FormatException("nothing after the type name");
            return current;
        }

        static object Get(object target, Type staticType, Segment segment)
        {
            Type type = target?.GetType() ?? staticType;
            object value;
            if (segment.Arguments != null)
            {
                value = Call(target, type, segment.Name, segment.Arguments);
            }
            else
            {
                FieldInfo f = type.GetField(segment.Name, Members);
                PropertyInfo p = f == null ? type.GetProperty(segment.Name, Members) : null;
                if (f == null && p == null) throw new MissingMemberException(type.Name, segment.Name);
                value = f != null ? f.GetValue(target) : p.GetValue(target);
            }
            foreach (int index in segment.Indexes)
            {
                value = value switch
                {
                    IList list => list[index],
                    Transform t => t.GetChild(index),
                    GameObject go => go.transform.GetChild(index).gameObject,
                    _ => throw new ArgumentException(segment.Name + " cannot be indexed")
                };
            }
            return value;
        }

        static object Call(object target, Type type, string name, List<string> arguments)
        {
            if (target is GameObject go && name == "GetChild") return go.transform.GetChild(ParseInt(arguments[0])).gameObject;
            if (target is Component c && !(target is Transform) && name == "GetChild") return c.transform.GetChild(ParseInt(arguments[0]));
            MethodInfo method = type.GetMethods(Members).Where(m => m.Name == name && !m.IsGenericMethod)
                .FirstOrDefault(m => m.GetParameters().Length >= arguments.Count && m.GetParameters().Skip(arguments.Count).All(x => x.IsOptional));
            if (method == null) throw new MissingMethodException(type.Name, name);
            ParameterInfo[] parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++) values[i] = i < arguments.Count ? Convert(arguments[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
            object result = method.Invoke(method.IsStatic ? null : target, values);
            if (result is IEnumerator routine && target is MonoBehaviour mb) return mb.StartCoroutine(routine);
            return result;
        }

        static object Convert(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Type)) return FindType(text) ?? throw new ArgumentException("no type named " + text);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(Vector3) || type == typeof(Vector2))
            {
                float[] v = text.Trim('(', ')').Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return type == typeof(Vector3) ? (object)new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0) : new Vector2(v[0], v[1]);
            }
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject) || type == typeof(Transform)) return text == "null" ? null : Evaluate(text);
            if (text == "null" && !type.IsValueType) return null;
            return System.Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type cached)) return cached;
            Type found = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || assembly.FullName.StartsWith("System") || assembly.FullName.StartsWith("Microsoft")) continue;
                Type[] all;
                try { all = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in all)
                {
                    if (t.Name != name || t.IsNested) continue;
                    // The game's own types win over the stand-ins' of the same name.
                    if (found == null || (found.Assembly == typeof(Object).Assembly && t.Assembly != found.Assembly)) found = t;
                }
            }
            return types[name] = found;
        }

        // The type of a component the scene holds by that name, where the game has more than one type of that name.
        static Type SceneType(string name) => PlayerLoop.SceneObjects().SelectMany(go => go.components).Where(c => !c.destroyed && c.GetType().Name == name).Select(c => c.GetType()).FirstOrDefault();

        // The scene's component of that type: an active one first.
        static Component FindComponent(Type type)
        {
            Component inactive = null;
            foreach (GameObject go in PlayerLoop.SceneObjects())
            {
                foreach (Component c in go.components)
                {
                    if (c.destroyed || !type.IsInstanceOfType(c)) continue;
                    if (go.activeInHierarchy) return c;
                    if (inactive is null) inactive = c;
                }
            }
            return inactive;
        }
    }
}
