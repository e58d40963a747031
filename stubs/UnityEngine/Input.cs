// Stand-in for the Unity engine: input set by the host for the next frame (mouse, touches, keys),
// the screen, the orthographic main camera and raycasts against the plane z = 0.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    /// <summary>Reads the input of the current frame; the host sets it through Engine before the frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static Vector3 nextMouse;
        private static bool nextDown, nextHeld, nextUp, down, held, up;
        private static Touch[] nextTouches = new Touch[0];
        private static Touch[] current = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static Touch[] touches => Engine.Locked(() => (Touch[])current.Clone());

        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetKeyDown(KeyCode key) => Engine.Locked(() => keys.Contains(key));

        internal static void PressKey(KeyCode key) => Engine.Locked(() => nextKeys.Add(key));

        internal static void SetMouse(Vector3 position, bool isDown, bool isHeld, bool isUp)
        {
            lock (Engine.Sync)
            {
                nextMouse = position;
                nextDown |= isDown;
                nextHeld = isHeld;
                nextUp |= isUp;
            }
        }

        internal static void SetTouches(Touch[] list) => Engine.Locked(() => nextTouches = (Touch[])(list ?? new Touch[0]).Clone());

        // Under Engine.Sync: what the host set becomes this frame's input.
        internal static void BeginFrame()
        {
            mousePosition = nextMouse;
            down = nextDown;
            held = nextHeld;
            up = nextUp;
            current = nextTouches;
            keys.UnionWith(nextKeys);
            nextDown = nextUp = false;
            nextTouches = new Touch[0];
            nextKeys.Clear();
        }

        internal static void EndFrame()
        {
            down = up = false;
            current = new Touch[0];
            keys.Clear();
        }

        internal static void Clear()
        {
            EndFrame();
            nextKeys.Clear();
            nextTouches = new Touch[0];
            nextDown = nextHeld = nextUp = held = false;
            nextMouse = mousePosition = Vector3.zero;
        }
    }

    /// <summary>Screen size and density, settable by the host (1080 x 1920 at 420 dpi).</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 420;
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }

        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
    }

    /// <summary>
    /// Camera.main is orthographic, one world unit a pixel, its centre at the screen's centre, at
    /// (0, 0, -10) looking along +z: world x and y are screen x and y less half the screen.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        private static Camera mainCamera;

        public static Camera main
        {
            get
            {
                lock (Engine.Sync)
                {
                    mainCamera = mainCamera ?? new GameObject("Main Camera", false).AddComponent<Camera>();
                    mainCamera.transform.position = new Vector3(0, 0, -10);
                    return mainCamera;
                }
            }
        }

        public Ray ScreenPointToRay(Vector3 position) => new Ray(ScreenToWorldPoint(position), Vector3.forward);
        public Vector3 ScreenToWorldPoint(Vector3 position) => new Vector3(position.x - Screen.width / 2f, position.y - Screen.height / 2f, position.z - 10);
    }

    /// <summary>Every ray hits the plane z = 0 (the board) when it reaches it within maxDistance.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = -1)
        {
            float along = ray.direction.z == 0 ? -1 : -ray.origin.z / ray.direction.z;
            hitInfo = new RaycastHit { point = ray.origin + ray.direction * along, distance = along * ray.direction.magnitude };
            return along >= 0 && hitInfo.distance <= maxDistance;
        }
    }
}
