// The start: plays the host app, the user's finger and the AR device for the Pizza Chef scenes,
// reading one command a line from standard input (see Commands).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Belremex.PizzaChef;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PizzaChefPlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var platform = RuntimePlatform.Android;
            string blobs = null, data = null;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--platform": platform = Scenes.ParsePlatform(value); i++; break;
                    case "--blobs": blobs = value; i++; break;
                    case "--data": data = value; i++; break;
                    default:
                        Console.Error.WriteLine("usage: dotnet run --project player -- [--platform android|ios|editor] [--blobs DIR] [--data DIR] < commands");
                        return 2;
                }
            }

            Scenes.Setup(platform, blobs, data);
            var commands = new Commands(Console.Out);
            Scenes.Start();

            string line;
            while ((line = Console.ReadLine()) != null && commands.Run(line))
            {
            }
            if (data == null)
            {
                Directory.Delete(UnityStub.Engine.PersistentDataPath, true);
            }
            return 0;
        }
    }

    /// <summary>
    /// One command a line ('#' starts a comment); Run answers false once the app has quit.
    /// </summary>
    public sealed class Commands
    {
        private static readonly List<string> iosInbox = new List<string>();
        private static Action<string> hostPrinter;
        private readonly TextWriter output;

        static Commands()
        {
            UnityStub.Engine.BeforeFrame += DeliverIos;
            UnityStub.Engine.OnReset += iosInbox.Clear;
        }

        /// <summary>
        /// Prints what the app sends the host, and what the commands show, to output.
        /// </summary>
        public Commands(TextWriter output)
        {
            this.output = output;
            if (hostPrinter != null)
            {
                UnityStub.AndroidHost.OnSend -= hostPrinter;
            }
            hostPrinter = json => output.WriteLine("host <- " + json);
            UnityStub.AndroidHost.OnSend += hostPrinter;
        }

        public bool Run(string line)
        {
            int hash = line.IndexOf('#');
            string text = (hash >= 0 ? line.Substring(0, hash) : line).Trim();
            if (text.Length == 0)
            {
                return !UnityStub.Engine.QuitRequested;
            }
            output.WriteLine("> " + text);
            string[] words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string rest = text.Substring(words[0].Length).Trim();
            try
            {
                Execute(words[0].ToLowerInvariant(), words, rest);
            }
            catch (Exception e)
            {
                output.WriteLine("error: " + e.Message);
            }
            if (UnityStub.Engine.QuitRequested)
            {
                output.WriteLine("app quit");
                return false;
            }
            return true;
        }

        private void Execute(string command, string[] words, string rest)
        {
            switch (command)
            {
                case "send":
                    Send(words[1], File.ReadAllText(Scenes.Resolve(rest.Substring(words[1].Length).Trim())));
                    break;
                case "wait":
                    Frames(Number(words[1]));
                    break;
                case "tap":
                    UnityStub.UserInput.Tap(Need(rest));
                    Gesture();
                    break;
                case "drag":
                    UnityStub.UserInput.Drag(Need(string.Join(" ", words.Skip(1).Take(words.Length - 3))),
                        new Vector2(Number(words[words.Length - 2]), Number(words[words.Length - 1])));
                    Gesture();
                    break;
                case "touch":
                    UnityStub.UserInput.Touch(new Vector2(Number(words[1]), Number(words[2])), Parse<TouchPhase>(words[3]));
                    Frames(0);
                    break;
                case "key":
                    UnityStub.UserInput.Key(Parse<KeyCode>(words[1]));
                    Frames(0);
                    break;
                case "camera":
                    UnityStub.ArDevice.CameraPermission = Parse<UnityStub.CameraAnswer>(words[1]);
                    break;
                case "ar":
                    UnityStub.ArDevice.SessionAnswer = Parse<UnityStub.SessionAnswer>(words[1]);
                    break;
                case "phone":
                    UnityStub.ArDevice.SetPhone(new Vector3(Number(words[1]), Number(words[2]), Number(words[3])), Number(words[4]), words.Length > 5 ? Number(words[5]) : 0f);
                    Frames(0);
                    break;
                case "choose":
                    Choose(Need(words[1]).GetComponentInChildren<TMP_Dropdown>(), rest.Substring(words[1].Length).Trim());
                    Frames(0);
                    break;
                case "plane":
                    UnityStub.ArDevice.AddPlane(new Vector3(Number(words[1]), Number(words[2]), Number(words[3])), words.Length > 4 ? Number(words[4]) : 1f);
                    Frames(0);
                    break;
                case "show":
                    output.Write(Show(rest.Length > 0 ? Need(rest) : null));
                    break;
                default:
                    throw new ArgumentException("unknown command " + command);
            }
        }

        /// <summary>
        /// The user picks the option with that text in the open list (its value set, onValueChanged raised).
        /// </summary>
        private static void Choose(TMP_Dropdown dropdown, string option)
        {
            int index = dropdown.options.FindIndex(o => o.text == option);
            if (index < 0)
            {
                throw new ArgumentException("no option " + option);
            }
            dropdown.value = index;
        }

        /// <summary>
        /// The host queues the message: Android polls it from the host's queue, iOS gets it through
        /// OnReceive on NATIVE_BRIDGE once the bridge is up; the editor has no host.
        /// </summary>
        public void Send(string contentType, string content)
        {
            string json = JsonConvert.SerializeObject(new NativeContentContainer { contentType = contentType, content = content });
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    UnityStub.AndroidHost.Enqueue(json);
                    break;
                case RuntimePlatform.IPhonePlayer:
                    iosInbox.Add(json);
                    DeliverIos();
                    break;
                default:
                    output.WriteLine("(no host in the editor: message dropped)");
                    break;
            }
        }

        private static void DeliverIos()
        {
            if (iosInbox.Count == 0)
            {
                return;
            }
            var bridge = GameObject.Find("NATIVE_BRIDGE");
            var native = bridge != null ? bridge.GetComponent<NativeComponent>() : null;
            if (native == null || Scenes.Get(native, "nativeBridge") == null)
            {
                return;
            }
            var messages = iosInbox.ToArray();
            iosInbox.Clear();
            foreach (var json in messages)
            {
                bridge.SendMessage("OnReceive", json);
            }
        }

        /// <summary>
        /// Runs frames for that much simulated time (at least one), stopping once the app quits.
        /// </summary>
        public static void Frames(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / UnityStub.Engine.FrameTime - 1e-4));
            for (int i = 0; i < frames && !UnityStub.Engine.QuitRequested; i++)
            {
                UnityStub.Engine.Step();
            }
        }

        /// <summary>
        /// Runs the frames a queued tap or drag takes.
        /// </summary>
        private static void Gesture()
        {
            do
            {
                Frames(0);
            }
            while (UnityStub.UserInput.PendingFrames > 0 && !UnityStub.Engine.QuitRequested);
        }

        private static float Number(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        private static T Parse<T>(string word) where T : struct
        {
            return (T)Enum.Parse(typeof(T), word, true);
        }

        private static GameObject Need(string path)
        {
            return Find(path) ?? throw new ArgumentException("no active object " + path);
        }

        /// <summary>
        /// The first active object whose name, and its parents' names, end the path "a/b/c".
        /// </summary>
        public static GameObject Find(string path)
        {
            string[] parts = path.Split('/');
            foreach (var t in Object.FindObjectsOfType<Transform>())
            {
                var x = t;
                int i = parts.Length - 1;
                while (i >= 0 && x != null && x.name == parts[i])
                {
                    i--;
                    x = x.parent;
                }
                if (i < 0 && t.gameObject.activeInHierarchy)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// The active objects worth seeing (project components, texts, buttons, and what holds
        /// them) as a tree with their texts and states; the pizza's pieces counted by name.
        /// </summary>
        public static string Show(GameObject root = null)
        {
            var text = new StringBuilder();
            text.AppendFormat(CultureInfo.InvariantCulture, "-- {0} at {1:0.00}s --\n", SceneManager.GetActiveScene().name, Time.time);
            var roots = root != null ? new[] { root.transform } : Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToArray();
            foreach (var t in roots)
            {
                Show(t, 0, text);
            }
            return text.ToString();
        }

        private static bool Show(Transform t, int depth, StringBuilder text)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return false;
            }
            string line = Describe(t.gameObject);
            var mark = text.Length;
            text.Append(' ', depth * 2).Append(t.name).Append(line).Append('\n');
            if (t.GetComponent<PizzaView>() != null)
            {
                var ar = Object.FindObjectOfType<ARPizzaDisplayController>();
                var origin = Object.FindObjectOfType<UnityEngine.XR.ARFoundation.ARSessionOrigin>();
                if (ar != null && ar.enabled && origin != null)
                {
                    // Where the pizza stands in the device's space (the space of "plane X Y Z").
                    var p = origin.transform.InverseTransformPoint(t.position);
                    text.Length--;
                    text.AppendFormat(CultureInfo.InvariantCulture, " at ({0:0.00}, {1:0.00}, {2:0.00})\n", p.x, p.y, p.z);
                }
                // The pieces are what the view instantiated; the rest is its own scene data.
                var pieces = t.Cast<Transform>().Where(c => c.name.EndsWith("(Clone)")).GroupBy(c => c.name.Substring(0, c.name.Length - 7))
                    .Select(g => g.Key + (g.Count() > 1 ? " x" + g.Count() : ""));
                text.Append(' ', depth * 2 + 2).Append("pieces: ").Append(string.Join(", ", pieces)).Append('\n');
                // The easter eggs: animators whose trigger fired, particle systems playing.
                foreach (var animator in t.GetComponentsInChildren<Animator>())
                {
                    string triggers = string.Join(",", UnityStub.Animators.Triggers(animator));
                    if (triggers.Length > 0)
                    {
                        text.Append(' ', depth * 2 + 2).Append(animator.name).Append("  Animator[").Append(triggers).Append("]\n");
                    }
                }
                foreach (var particles in t.GetComponentsInChildren<ParticleSystem>().Where(p => p.isPlaying))
                {
                    text.Append(' ', depth * 2 + 2).Append(particles.name).Append("  ParticleSystem[playing]\n");
                }
                return true;
            }
            if (t.GetComponent<CarouselItem>() != null)
            {
                return true;
            }
            bool shown = line.Length > 0;
            for (int i = 0; i < t.childCount; i++)
            {
                shown |= Show(t.GetChild(i), depth + 1, text);
            }
            if (!shown)
            {
                text.Length = mark;
            }
            return shown;
        }

        private static string Describe(GameObject go)
        {
            var parts = new List<string>();
            foreach (var c in go.GetComponents<Component>())
            {
                if (c is TMP_Text tmp && tmp.enabled && !string.IsNullOrEmpty(tmp.text))
                {
                    parts.Add(JsonConvert.ToString(tmp.text));
                }
                else if (c is Text label && label.enabled && !string.IsNullOrEmpty(label.text))
                {
                    parts.Add(JsonConvert.ToString(label.text));
                }
                else if (c is TMP_Dropdown dropdown)
                {
                    parts.Add("TMP_Dropdown " + string.Join(", ", dropdown.options.Select((o, i) => i == dropdown.value ? "[" + o.text + "]" : o.text)));
                }
                else if (c is Selectable selectable)
                {
                    parts.Add(c.GetType().Name + (selectable.interactable ? "" : "(off)"));
                }
                else if (c is CarouselItem item)
                {
                    parts.Add(JsonConvert.ToString(item.Model.Name) + " x" + item.Model.Quantity + (Object.FindObjectOfType<Carousel>()?.Selected == item ? " selected" : ""));
                    foreach (var icon in item.GetComponentsInChildren<AddRemoveIcon>())
                    {
                        if (icon.ViewState == ViewState.In || icon.ViewState == ViewState.TransitioningIn)
                        {
                            parts.Add(icon.name + (icon.enabled ? "" : "(off)"));
                        }
                    }
                }
                else if (c != null && c.GetType().Assembly == typeof(PizzaView).Assembly && !(c is TransitionComponent) && !(c is QuantityDisplay))
                {
                    string name = c.GetType().Name;
                    if (c is Behaviour b && !b.enabled) name += "(off)";
                    if (c is IView view) name += "[" + view.ViewState + "]";
                    if (c is SwitchButton sw) name += sw.SwitchState ? "[on]" : "[off]";
                    if (c is AddToOrderView order) name += " size " + order.SizeSelection;
                    if (c is Carousel) name += " scroll " + ((ScrollRect)Scenes.Get(c, "scroller")).horizontalNormalizedPosition.ToString("0.00", CultureInfo.InvariantCulture);
                    if (c is OrbitCamera && Scenes.Get(c, "viewAngle") is Vector3 angle) name += string.Format(CultureInfo.InvariantCulture, " angles ({0:0.0}, {1:0.0})", angle.x, angle.y);
                    if (c is FogOverlay) name += " fog " + ((CanvasGroup)Scenes.Get(c, "fogGroup")).alpha.ToString("0.00", CultureInfo.InvariantCulture);
                    parts.Add(name);
                }
            }
            return parts.Count == 0 ? "" : "  " + string.Join(" ", parts);
        }
    }
}
