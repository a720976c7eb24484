using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

// Typed commands (DESIGN "The host"): wait, click, tap, rtap, move, key, tree, show, set, quit; '#' starts a comment.
public class CommandRunner
{
    const float Frame = 1f / 60f;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    readonly TextWriter output;

    public CommandRunner(TextWriter output) { this.output = output; }

    public bool Quitting { get; private set; }

    public void Run(string line)
    {
        int hash = line.IndexOf('#');
        if (hash >= 0) line = line.Substring(0, hash);
        var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        switch (words[0])
        {
            case "wait":
                for (int i = (int)Math.Round(Num(words[1]) * 60); i > 0; i--) Engine.Step(Frame);
                break;
            case "click":
                Engine.ClickUI(Find(words[1]));
                Engine.Step(Frame);
                break;
            case "tap":
            case "rtap":
                Engine.PointerScreen = ToScreen(Num(words[1]), Num(words[2]));
                Engine.PressMouse(words[0] == "tap" ? 0 : 1);
                Engine.Step(Frame);
                break;
            case "move":
                Engine.PointerScreen = ToScreen(Num(words[1]), Num(words[2]));
                Engine.Step(Frame);
                break;
            case "key":
                Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                Engine.Step(Frame);
                break;
            case "tree":
                if (words.Length > 1) Tree(Find(words[1]).transform, "");
                else foreach (var root in Roots()) Tree(root, "");
                break;
            case "show":
                Show(Find(words[1]));
                break;
            case "set":
                Set(Find(words[1]), words[2], string.Join(" ", words.Skip(3)));
                break;
            case "quit":
                Engine.Quit();
                Quitting = true;
                break;
            default:
                throw new ArgumentException("unknown command: " + words[0]);
        }
    }

    static float Num(string s) => float.Parse(s, Inv);

    // A world point through the main camera to screen pixels.
    static Vector2 ToScreen(float x, float y) => Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));

    static List<GameObject> Active() => UnityEngine.Object.FindObjectsOfType<GameObject>().ToList();

    static IEnumerable<Transform> Roots() => Active().Where(g => g.transform.parent == null).Select(g => g.transform);

    static IEnumerable<Transform> Children(Transform t)
    {
        for (int i = 0; i < t.childCount; i++) yield return t.GetChild(i);
    }

    // A path "Canvas/MainMenuPanel/StartButton", or one that starts with a name unique among active objects.
    public static GameObject Find(string path)
    {
        var parts = path.Split('/');
        var named = Active().Where(g => g.name == parts[0]).ToList();
        if (named.Count > 1) named = named.Where(g => g.transform.parent == null).ToList();
        if (named.Count != 1) throw new ArgumentException("no single active object named " + parts[0]);
        var t = named[0].transform;
        if (parts.Length > 1) t = t.Find(string.Join("/", parts.Skip(1)));
        if (t == null) throw new ArgumentException("no object " + path);
        return t.gameObject;
    }

    void Tree(Transform t, string indent)
    {
        if (!t.gameObject.activeSelf) return;
        var p = t.position;
        output.WriteLine($"{indent}{t.name} ({F(p.x)}, {F(p.y)}){Screen(t.gameObject)}");
        foreach (var child in Children(t)) Tree(child, indent + "  ");
    }

    // What a screen shows of an object: texts, images and fill, buttons, sliders, sprites, sound.
    static string Screen(GameObject go)
    {
        var s = "";
        foreach (var text in go.GetComponents<TextMeshProUGUI>()) s += $" \"{text.text}\"";
        foreach (var image in go.GetComponents<Image>())
        {
            if (image.sprite != null) s += " sprite=" + image.sprite.name;
            if (image.fillAmount < 1f) s += " fill=" + F(image.fillAmount);
        }
        foreach (var button in go.GetComponents<Button>()) s += button.interactable ? " [button]" : " [button disabled]";
        foreach (var slider in go.GetComponents<Slider>()) s += $" [slider {F(slider.value)} of {F(slider.minValue)}..{F(slider.maxValue)}]";
        foreach (var sprite in go.GetComponents<SpriteRenderer>()) if (sprite.sprite != null) s += " sprite=" + sprite.sprite.name;
        foreach (var audio in go.GetComponents<AudioSource>())
            if (audio.clip != null) s += $" [audio {audio.clip.name} {(audio.isPlaying ? "playing" : "stopped")} volume {F(audio.volume)}]";
        return s;
    }

    // As an inspector: a script's serialized and public fields and its public properties; an engine component's public settable properties.
    void Show(GameObject go)
    {
        output.WriteLine($"{go.name} active={go.activeSelf} layer={go.layer} tag={go.tag} position={go.transform.position}");
        foreach (var component in go.GetComponents<Component>())
        {
            var type = component.GetType();
            output.WriteLine("  " + type.Name);
            if (type.Assembly != typeof(Component).Assembly)
            {
                foreach (var field in Fields(type))
                    output.WriteLine($"    {field.Name} = {Value(field.GetValue(component), 0)}");
                foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    if (property.DeclaringType.Assembly == type.Assembly && property.GetGetMethod() != null && property.GetIndexParameters().Length == 0)
                        output.WriteLine($"    {property.Name} = {Value(property.GetValue(component), 0)}");
                continue;
            }
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.DeclaringType.IsAssignableFrom(typeof(Component)) || property.GetIndexParameters().Length > 0
                    || property.GetGetMethod() == null || property.GetSetMethod() == null) continue;
                output.WriteLine($"    {property.Name} = {Value(property.GetValue(component), 0)}");
            }
        }
    }

    static IEnumerable<FieldInfo> Fields(Type type)
    {
        var stop = typeof(MonoBehaviour);
        var chain = new List<Type>();
        for (var t = type; t != null && t != stop && t != typeof(Component) && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
        return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false)) || f.IsDefined(typeof(SerializeField), false));
    }

    static string Value(object v, int depth)
    {
        if (v is UnityEngine.Object o) return o == null ? "null" : $"{o.name} ({o.GetType().Name})";
        if (v == null) return "null";
        if (v is string s) return "\"" + s + "\"";
        if (v is float f) return F(f);
        if (v is IEnumerable list)
        {
            var items = list.Cast<object>().ToList();
            return "[" + string.Join(", ", items.Take(12).Select(i => Value(i, depth + 1))) + (items.Count > 12 ? $", ... {items.Count} in all" : "") + "]";
        }
        var type = v.GetType();
        if (depth < 2 && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false))
            return "{" + string.Join(", ", Fields(type).Select(fi => fi.Name + "=" + Value(fi.GetValue(v), depth + 1))) + "}";
        return Convert.ToString(v, Inv);
    }

    static string F(float f) => f.ToString("0.##", Inv);

    // set PATH TYPE.FIELD VALUE, as the inspector edits a field (or, lacking one, the property of that name, e.g. Slider.value).
    static void Set(GameObject go, string typeField, string text)
    {
        int dot = typeField.LastIndexOf('.');
        string typeName = typeField.Substring(0, dot), name = typeField.Substring(dot + 1);
        var component = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == typeName);
        if (component == null) throw new ArgumentException($"{go.name} has no {typeName}");
        var field = Fields(component.GetType()).FirstOrDefault(f => f.Name == name);
        var property = field == null ? component.GetType().GetProperty(name) : null;
        if (field == null && property == null) throw new ArgumentException($"{typeName} has no field {name}");
        var type = field != null ? field.FieldType : property.PropertyType;
        object value = Parse(text, type);
        if (field != null) field.SetValue(component, value);
        else property.SetValue(component, value);
    }

    static object Parse(string text, Type type)
    {
        if (type == typeof(string)) return text;
        if (type.IsEnum) return Enum.Parse(type, text, true);
        if (type == typeof(Vector2) || type == typeof(Vector3))
        {
            var n = text.Split(',').Select(Num).ToArray();
            return type == typeof(Vector2) ? new Vector2(n[0], n[1]) : (object)new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0);
        }
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            if (text == "null") return null;
            var go = Find(text);
            return type == typeof(GameObject) ? go : go.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
        }
        return Convert.ChangeType(text, type, Inv);
    }
}
