// Stand-in for the Unity engine (UnityEngine): the scene objects, the components and the player loop that
// runs them, as Unity does. It plays the host for the example and the tests; it renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    public class GameObject : Object
    {
        private readonly List<Component> m_components = new List<Component>();
        private bool m_active = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Player.s_objects.Add(this);
        }

        public static GameObject Find(string name)
        {
            // Searches every object created since the last Reset, inactive ones included, by exact
            // name; Unity's GameObject.Find returns only active objects.
            return Player.s_objects.Find(found => found.name == name);
        }

        public Transform transform { get { return GetComponent<Transform>(); } }
        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy
        {
            get { return m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Only sets the flag; Unity would also call OnEnable or OnDisable on the object's
            // scripts.
            m_active = value;
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            m_components.Add(component);
            // Awake is never called in this stub, unlike Unity, which calls it during
            // AddComponent; here a script first runs at Start in Player.Frame.
            if (component is MonoBehaviour)
            {
                Player.s_toStart.Add(component as MonoBehaviour);
            }
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            return m_components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive) where T : class
        {
            if (!m_active && !includeInactive)
            {
                return;
            }
            found.AddRange(m_components.OfType<T>());
            foreach (Transform child in transform.m_children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        // Calls the method of that name on every script of this object, public or not.
        public void SendMessage(string methodName, object value = null)
        {
            // A name that no script defines does nothing here, while Unity's default SendMessage
            // logs an error when nothing receives it.
            foreach (MonoBehaviour behaviour in m_components.OfType<MonoBehaviour>().ToArray())
            {
                MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null)
                {
                    method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new object[] { value });
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return m_parent; }
            set
            {
                if (m_parent != null) m_parent.m_children.Remove(this);
                m_parent = value;
                if (m_parent != null) m_parent.m_children.Add(this);
            }
        }

        // A path of child names separated by '/'.
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found.m_children.Find(child => child.gameObject.name == part);
                if (found == null)
                {
                    return null;
                }
            }
            return found;
        }
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Player.Run(routine);
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator m_routine;
        internal object m_waitFor;
        internal int m_frame;
        internal bool m_done;
    }

    public sealed class WaitForEndOfFrame
    {
    }

    // The player loop: each frame starts the new scripts, calls Update on the active ones, then resumes the
    // coroutines whose wait is over (after Update, then at the end of the frame), as Unity does.
    public static class Player
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_toStart = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_started = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static string s_levelToLoad;

        public static int frameCount;
        public static string ended;   // why the run ended: "LoadLevel <scene>", "Quit" or "Exit"
        public static string openedURL;

        public static void Reset()
        {
            s_objects.Clear();
            s_toStart.Clear();
            s_started.Clear();
            s_coroutines.Clear();
            s_levelToLoad = null;
            ended = null;
            openedURL = null;
            PlayerPrefs.DeleteAll();
            UnityPlayerActivity.myActivity = new UnityPlayerActivity();
        }

        public static void Frame()
        {
            frameCount++;
            Time.s_time = Time.realtimeSinceStartup;
            foreach (MonoBehaviour behaviour in s_toStart.ToArray())
            {
                if (behaviour.gameObject.activeInHierarchy)
                {
                    s_toStart.Remove(behaviour);
                    s_started.Add(behaviour);
                    IEnumerator routine = Call(behaviour, "Start") as IEnumerator;
                    if (routine != null)
                    {
                        Run(routine);
                    }
                }
            }
            foreach (MonoBehaviour behaviour in s_started.ToArray())
            {
                if (behaviour.gameObject.activeInHierarchy)
                {
                    Call(behaviour, "Update");
                }
            }
            Resume(false);
            Resume(true);
            // Unlike Unity, which would load the named scene, the run ends here: the started
            // scripts get OnDestroy, everything is cleared, and ended is set after Reset because
            // Reset clears it.
            if (s_levelToLoad != null)
            {
                foreach (MonoBehaviour behaviour in s_started.ToArray())
                {
                    Call(behaviour, "OnDestroy");
                }
                string level = s_levelToLoad;
                Reset();
                ended = "LoadLevel " + level;
            }
        }

        internal static Coroutine Run(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { m_routine = routine };
            s_coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        private static void Resume(bool endOfFrame)
        {
            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                object wait = coroutine.m_waitFor;
                bool ready = wait is WaitForEndOfFrame ? endOfFrame
                    : !endOfFrame && coroutine.m_frame != frameCount
                        && (wait is WWW ? ((WWW)wait).isDone : wait is Coroutine ? ((Coroutine)wait).m_done : true);
                if (ready)
                {
                    Step(coroutine);
                }
            }
        }

        // Runs the coroutine to its next yield; an exception ends it and is logged.
        private static void Step(Coroutine coroutine)
        {
            coroutine.m_frame = frameCount;
            try
            {
                if (coroutine.m_routine.MoveNext())
                {
                    coroutine.m_waitFor = coroutine.m_routine.Current;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            coroutine.m_done = true;
            s_coroutines.Remove(coroutine);
        }

        private static object Call(MonoBehaviour behaviour, string methodName)
        {
            MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return method == null ? null : method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }
}
