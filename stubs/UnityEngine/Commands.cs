// Stand-in for the player's screen and hands: the typed commands of the start (wait, click, type, drag, key, focus,
// show, quit) feed Input and the UI, and show prints what is on the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Commands
    {
        class Drag
        {
            public GameObject target;
            public Vector3 from;
            public Vector3 to;
            public int frame;
            public const int Frames = 8;
        }

        static Drag drag;
        static bool focused = true;

        /// <summary>
        /// Reads one command a line until quit or the end of the input.
        /// </summary>
        public static void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (!Execute(line)) break;
            }
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Runs one typed command; false for quit.
        /// </summary>
        public static bool Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            string[] parts = line.Split(new[] { ' ' }, 2);
            string rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            Headless.Out.WriteLine("> " + line);
            switch (parts[0])
            {
                case "wait":
                    float s;
                    if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out s)) { Headless.Out.WriteLine("usage: wait SECONDS"); break; }
                    if (focused) Headless.Run(s); else Headless.Sleep(s);
                    break;
                case "click":
                    Click(rest);
                    break;
                case "type":
                    string[] t = rest.Split(new[] { ' ' }, 2);
                    Type(t[0], t.Length > 1 ? t[1] : string.Empty);
                    break;
                case "drag":
                    string[] d = rest.Split(' ');
                    float x, y;
                    if (d.Length != 3 || !float.TryParse(d[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(d[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) { Headless.Out.WriteLine("usage: drag NAME X Y"); break; }
                    DragTo(d[0], x, y);
                    break;
                case "key":
                    if (rest != "escape") { Headless.Out.WriteLine("usage: key escape"); break; }
                    Input.keysDown.Add(KeyCode.Escape);
                    Headless.Step();
                    Input.keysDown.Clear();
                    break;
                case "focus":
                    focused = rest != "off";
                    Headless.Broadcast("OnApplicationFocus", focused);
                    if (focused) Headless.Step();
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    return false;
                default:
                    Headless.Out.WriteLine("commands: wait S | click NAME | type NAME TEXT | drag NAME X Y | key escape | focus off|on | show | quit");
                    break;
            }
            return true;
        }

        static GameObject FindActive(string name, Func<GameObject, bool> fits)
        {
            return Headless.Live().FirstOrDefault(g => g.activeInHierarchy && Headless.NameMatches(g, name) && fits(g));
        }

        /// <summary>
        /// Clicks a button or toggle by its object's name, else an IMGUI button by its label.
        /// </summary>
        public static void Click(string name)
        {
            // The target is found by its name alone, so a panel or other UI drawn over it does not
            // stop the click, unlike Unity, where the EventSystem sends a click only to the
            // topmost raycast target under the pointer.
            GameObject go = FindActive(name, g => g.GetComponent<Selectable>() != null);
            if (go != null)
            {
                Selectable sel = go.GetComponent<Selectable>();
                if (!sel.interactable || !sel.enabled)
                {
                    Headless.Out.WriteLine(name + " is not interactable");
                }
                else if (sel is Button)
                {
                    ((Button)sel).onClick.Invoke();
                }
                else if (sel is Toggle)
                {
                    ((Toggle)sel).isOn = !((Toggle)sel).isOn;
                }
                Headless.Step();
                return;
            }
            KeyValuePair<string, Rect> gui = GUI.buttons.FirstOrDefault(b => b.Key == name);
            if (gui.Key != null)
            {
                Rect r = gui.Value;
                GUI.click = new Vector2(r.x + r.width / 2f, r.y + r.height / 2f);
                Headless.Step();
                return;
            }
            Headless.Out.WriteLine("nothing to click named " + name);
        }

        public static void Type(string name, string text)
        {
            GameObject go = FindActive(name, g => g.GetComponent<InputField>() != null);
            if (go == null)
            {
                Headless.Out.WriteLine("no input field named " + name);
                return;
            }
            InputField field = go.GetComponent<InputField>();
            field.text = text;
            field.onEndEdit.Invoke(text);
            Headless.Step();
        }

        /// <summary>
        /// Mouse down on the object, moved over a few frames to the world point, mouse up; objects with a Collider2D
        /// get OnMouseDown/Drag/Up, UI ones their drag handlers.
        /// </summary>
        public static void DragTo(string name, float x, float y)
        {
            GameObject go = FindActive(name, g => true);
            if (go == null)
            {
                Headless.Out.WriteLine("nothing named " + name);
                return;
            }
            Collider2D col = go.GetComponent<Collider2D>();
            bool ui = go.GetComponents<IDragHandler>().Length > 0;
            if (!ui && (col == null || !col.enabled))
            {
                Headless.Out.WriteLine(name + " can't be dragged now");
                return;
            }
            drag = new Drag { target = go, from = go.transform.position, to = new Vector3(x, y, 0f) };
            while (drag != null) Headless.Step();
        }

        static T[] GetComponents<T>(this GameObject go)
        {
            return go.components.OfType<T>().ToArray();
        }

        static Vector3 ToScreen(Vector3 world)
        {
            Camera cam = Camera.main;
            return cam != null ? cam.WorldToScreenPoint(world) : world;
        }

        /// <summary>
        /// Feeds the drag in progress to its object, one step a frame, before the scripts' Update.
        /// </summary>
        internal static void ApplyInput()
        {
            if (drag == null) return;
            GameObject go = drag.target;
            if (go == null || go.destroyed)
            {
                drag = null;
                return;
            }
            Vector3 last = Vector3.Lerp(drag.from, drag.to, (drag.frame - 1) / (float)Drag.Frames);
            Vector3 now = Vector3.Lerp(drag.from, drag.to, drag.frame / (float)Drag.Frames);
            Input.mousePosition = ToScreen(now);
            PointerEventData data = new PointerEventData { position = now, pressPosition = drag.from, delta = now - last };
            bool ui = go.GetComponents<IDragHandler>().Length > 0;
            if (drag.frame == 0)
            {
                // OnBeginDrag comes on the first frame, with no OnPointerDown before it, unlike
                // Unity's EventSystem, which sends pointer-down first and begins a drag only once
                // the pointer has moved past the drag threshold.
                if (ui) foreach (IBeginDragHandler h in go.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
                else Send(go, "OnMouseDown");
            }
            else
            {
                if (ui) foreach (IDragHandler h in go.GetComponents<IDragHandler>()) h.OnDrag(data);
                else Send(go, "OnMouseDrag");
            }
            if (drag.frame == Drag.Frames)
            {
                // The end-drag delta is the whole move from start to end, unlike Unity, where
                // PointerEventData.delta is only the movement since the last update; ScrollSnap's
                // OnEndDrag reads this delta to decide whether to turn the page.
                data.delta = drag.to - drag.from;
                if (ui) foreach (IEndDragHandler h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
                else Send(go, "OnMouseUp");
                drag = null;
                return;
            }
            drag.frame++;
        }

        static void Send(GameObject go, string method)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.enabled && !mb.destroyed) Headless.Call(mb, method);
            }
        }

        /// <summary>
        /// Prints the active objects that hold something to see: texts, values, buttons, scripts; then the IMGUI boxes
        /// and buttons and the sounds played since the last show.
        /// </summary>
        public static void Show()
        {
            TextWriter o = Headless.Out;
            o.WriteLine(string.Format(CultureInfo.InvariantCulture, "== scene {0}, time {1:F1}s", Headless.ActiveScene, Time.time));
            foreach (GameObject go in Headless.Live().Where(g => g.transform.parent == null && g.activeSelf && !g.persistent).OrderBy(g => g.order))
            {
                foreach (string line in ShowTree(go, 0)) o.WriteLine(line);
            }
            foreach (string box in GUI.boxes) o.WriteLine("[GUI box] " + box);
            foreach (var b in GUI.buttons) o.WriteLine("[GUI button] " + b.Key);
            if (AudioSource.played.Count > 0)
            {
                o.WriteLine("sounds: " + string.Join(", ", AudioSource.played.GroupBy(s => s).Select(g => g.Count() > 1 ? g.Key + " x" + g.Count() : g.Key)));
                AudioSource.played.Clear();
            }
        }

        /// <summary>
        /// One line an object that holds something or contains what does; children without children of their own join
        /// their parent's line.
        /// </summary>
        static List<string> ShowTree(GameObject go, int depth)
        {
            List<GameObject> children = go.transform.children.Select(c => c.gameObject).Where(c => c.activeSelf).ToList();
            List<string> parts = new List<string>();
            string own = Describe(go);
            if (own != null) parts.Add(own);
            foreach (GameObject leaf in children.Where(c => !c.transform.children.Any(g => g.gameObject.activeSelf)))
            {
                string d = Describe(leaf);
                if (d != null) parts.Add("| " + d);
            }
            List<string> lines = new List<string>();
            foreach (GameObject child in children.Where(c => c.transform.children.Any(g => g.gameObject.activeSelf)))
            {
                lines.AddRange(ShowTree(child, depth + 1));
            }
            if (parts.Count > 0 || lines.Count > 0)
            {
                if (own == null) parts.Insert(0, go.name);
                lines.Insert(0, new string(' ', depth * 2) + string.Join(" ", parts));
            }
            return lines;
        }

        static string Describe(GameObject go)
        {
            List<string> parts = new List<string>();
            var scripts = go.components.OfType<MonoBehaviour>().Where(m => m.GetType().Assembly != typeof(Object).Assembly).Select(m => m.GetType().Name).ToList();
            if (scripts.Count > 0) parts.Add("<" + string.Join(",", scripts) + ">");
            if (scripts.Count > 0 && go.transform.position != Vector3.zero)
            {
                parts.Add("at " + go.transform.position.ToString());
            }
            Text text = go.GetComponent<Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) parts.Add("\"" + text.text + "\"");
            InputField input = go.GetComponent<InputField>();
            if (input != null) parts.Add("input \"" + input.text + "\"");
            Slider slider = go.GetComponent<Slider>();
            if (slider != null) parts.Add(string.Format(CultureInfo.InvariantCulture, "slider {0:0.###}", slider.value));
            Toggle toggle = go.GetComponent<Toggle>();
            if (toggle != null) parts.Add("toggle " + (toggle.isOn ? "on" : "off") + (toggle.interactable ? string.Empty : " (locked)"));
            Button button = go.GetComponent<Button>();
            if (button != null) parts.Add((button.interactable ? "button" : "button (locked)") + (button.image != null && button.image.sprite != null ? " " + button.image.sprite.name : string.Empty));
            Image image = go.GetComponent<Image>();
            if (image != null && image.enabled && image.fillAmount < 1f) parts.Add(string.Format(CultureInfo.InvariantCulture, "fill {0:0.##}", image.fillAmount));
            if (image != null && image.enabled && image.sprite != null && go.GetComponent<Selectable>() == null && go.transform.childCount == 0) parts.Add("image " + image.sprite.name);
            if (image != null && image.enabled && image.color.a < 1f) parts.Add(string.Format(CultureInfo.InvariantCulture, "alpha {0:0.##}", image.color.a));
            ScrollSnap snap = go.GetComponent<ScrollSnap>();
            if (snap != null) parts.Add("page " + (snap.CurrentIndex + 1) + " of " + (snap.content != null ? snap.content : go.transform).childCount);
            RectTransform rect = go.transform as RectTransform;
            if (scripts.Count > 0 && rect.sizeDelta != Vector2.zero) parts.Add("size " + rect.sizeDelta);
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            if (group != null && group.alpha < 1f) parts.Add(string.Format(CultureInfo.InvariantCulture, "alpha {0:0.##}", group.alpha));
            SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
            if (parts.Count == 0 && go.transform.parent == null && sprite != null && sprite.enabled && sprite.sprite != null)
            {
                parts.Add("sprite " + sprite.sprite.name + " at " + go.transform.position);
            }
            if (parts.Count == 0) return null;
            return go.name + " " + string.Join(" ", parts);
        }
    }
}
