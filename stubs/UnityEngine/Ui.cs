// Stand-in for the Unity engine: UI components as plain state (Text, Image, Button, ScrollRect),
// UnityEvent, placeholder art (Texture2D, Sprite, Resources) and Animation/Animator.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>Listeners run in the order they were added. Instantiate gives each copy its own event.</summary>
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => Engine.Locked(() => listeners.Add(call));

        public void Invoke()
        {
            foreach (UnityAction call in Engine.Locked(listeners.ToArray)) call();
        }

        // For an instantiated hierarchy: a listener on a component of the original calls the
        // matching component of the copy.
        internal UnityEvent Copy(Dictionary<Object, Object> map)
        {
            UnityEvent copy = new UnityEvent();
            copy.listeners.AddRange(Engine.Locked(listeners.ToArray).Select(call => call.Target is Object target && map.TryGetValue(target, out Object mapped)
                ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), mapped, call.Method) : call));
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    /// <summary>onClick is invoked by whoever taps the button (the host); interactable is plain state.</summary>
    public class Button : Behaviour
    {
        public bool interactable { get; set; } = true;
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class ScrollRect : Behaviour
    {
    }
}

namespace UnityEngine
{
    /// <summary>A blank placeholder image: nothing decodes or draws pixels.</summary>
    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }

    /// <summary>A sprite over a texture; it keeps the texture's name.</summary>
    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { name = texture?.name };
        }
    }

    /// <summary>No art ships: a Sprite asked for is a blank placeholder named by its path.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return typeof(T) == typeof(Sprite) ? Sprite.Create(new Texture2D(1, 1) { name = path }, new Rect(0, 0, 1, 1), Vector2.zero) as T : null;
        }
    }

    /// <summary>Play prints "&lt;object name&gt;: Animation.Play &lt;clip&gt;"; nothing animates.</summary>
    public class Animation : Behaviour
    {
        public bool Play(string animation)
        {
            Console.WriteLine(name + ": Animation.Play " + animation);
            return true;
        }
    }

    public class Animator : Behaviour
    {
    }
}
