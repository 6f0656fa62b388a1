// Stand-in for the Unity engine's built-in components, as plain state with no drawing and no sound device:
// SpriteRenderer, Animator (with timed animation events), ParticleSystem, AudioSource, Collider2D, Canvas, CanvasGroup,
// and IMGUI (GUI, GUISkin, GUITexture, Event).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        /// <summary>
        /// The sprite's size times the object's scale, centred on the object.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3 size = sprite == null ? Vector3.zero : Vector3.Scale(sprite.bounds.size, transform.lossyScale);
                return new Bounds(transform.position, size);
            }
        }
    }

    /// <summary>
    /// Plays on while active and enabled, at its speed; an event set on the prefab (AddEvent) calls its method by name
    /// on the object's scripts once the play time passes it.
    /// </summary>
    public class Animator : Behaviour
    {
        [Serializable]
        class AnimationEvent
        {
            public float time;
            public string method;
        }

        public float speed = 1f;
        float playTime;
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        List<AnimationEvent> events = new List<AnimationEvent>();

        public void SetBool(string name, bool value) { bools[name] = value; }

        public bool GetBool(string name)
        {
            bool v;
            return bools.TryGetValue(name, out v) && v;
        }

        public void SetTime(double t) { playTime = (float)t; }

        public void AddEvent(float atTime, string method) { events.Add(new AnimationEvent { time = atTime, method = method }); }

        internal void Tick(float dt)
        {
            if (!enabled) return;
            float before = playTime;
            playTime += dt * speed;
            foreach (AnimationEvent e in events.ToList())
            {
                if (before < e.time && playTime >= e.time) gameObject.SendMessage(e.method);
            }
        }
    }

    /// <summary>
    /// Nothing is drawn, so playing and stopping leave nothing to keep.
    /// </summary>
    public class ParticleSystem : Component
    {
        public void Play(bool withChildren = true) { }
        public void Stop(bool withChildren = true) { }
        public void Clear(bool withChildren = true) { }
    }

    /// <summary>
    /// Sound state only; what was played since the last look is kept for the console's show.
    /// </summary>
    public class AudioSource : Behaviour
    {
        internal static List<string> played = new List<string>();

        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Played();
        }

        public void Stop() { isPlaying = false; }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            isPlaying = true;
            Played();
        }

        void Played()
        {
            if (volume > 0f) played.Add(gameObject.name);
        }
    }

    public class Collider2D : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public class GUISkin : Object
    {
    }

    public class GUITexture : Behaviour
    {
        public Rect pixelInset;
    }

    public class Event
    {
    }

    /// <summary>
    /// Immediate-mode GUI: boxes and buttons drawn in a frame are recorded; a button is pressed when a typed click
    /// falls in its rect.
    /// </summary>
    public static class GUI
    {
        public static GUISkin skin;
        public static Color color = Color.white;
        internal static List<string> boxes = new List<string>();
        internal static List<KeyValuePair<string, Rect>> buttons = new List<KeyValuePair<string, Rect>>();
        static List<string> frameBoxes = new List<string>();
        static List<KeyValuePair<string, Rect>> frameButtons = new List<KeyValuePair<string, Rect>>();
        internal static Vector2? click;

        public static void Box(Rect position, string text) { frameBoxes.Add(text); }

        public static bool Button(Rect position, string text)
        {
            frameButtons.Add(new KeyValuePair<string, Rect>(text, position));
            if (click.HasValue && position.Contains(click.Value))
            {
                click = null;
                return true;
            }
            return false;
        }

        internal static void BeginFrame()
        {
            frameBoxes = new List<string>();
            frameButtons = new List<KeyValuePair<string, Rect>>();
        }

        internal static void EndFrame()
        {
            boxes = frameBoxes;
            buttons = frameButtons;
            click = null;
        }
    }
}
