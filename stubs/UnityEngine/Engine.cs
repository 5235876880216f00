// Stand-in for the Unity engine (UnityEngine): the values, assets and services that the scripts call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public enum RuntimePlatform
    {
        WindowsEditor, OSXEditor, WindowsPlayer, OSXPlayer, IPhonePlayer, Android
    }

    public enum TextureFormat
    {
        ARGB32 = 5
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class Texture : Object
    {
        public int width, height;
    }

    // Nothing is drawn, so the pixels are not kept.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
        }

        public void SetPixels(Color[] colors)
        {
        }

        public void Apply()
        {
        }
    }

    public class Font : Object
    {
    }

    public class TextAsset : Object
    {
        public string text;
    }

    // Unity's own bundle format can't be read here: a bundle is never loaded.
    public class AssetBundle : Object
    {
        public Object mainAsset;

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    public static class Screen
    {
        public static int sleepTimeout;
        /// <summary>
        /// Fixed at the design size here, unlike Unity, where they report the actual screen.
        /// </summary>
        public static int width = 1280, height = 720;
    }

    public static class Time
    {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        internal static float s_time;

        public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
        /// <summary>
        /// Real time read at each frame's start with no time scale, whereas Unity's Time.time
        /// follows Time.timeScale.
        /// </summary>
        public static float time { get { return s_time; } }
    }

    public static class Application
    {
        public static string persistentDataPath = string.Empty;
        public static string streamingAssetsPath = string.Empty;
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static int targetFrameRate = -1;

        public static void Quit()
        {
            // Records why the run ended instead of closing the app; the example's loop stops once
            // ended is set.
            Player.ended = "Quit";
        }

        // The scene is left at the end of the frame.
        public static void LoadLevel(string name)
        {
            Player.s_levelToLoad = name;
        }

        public static void OpenURL(string url)
        {
            // Only records the URL; nothing is opened, unlike Unity.
            Player.openedURL = url;
        }
    }

    // Kept in memory for the run.
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> s_prefs = new Dictionary<string, object>();

        public static bool HasKey(string key)
        {
            return s_prefs.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            s_prefs.Remove(key);
        }

        public static void DeleteAll()
        {
            s_prefs.Clear();
        }

        public static string GetString(string key)
        {
            object value;
            return s_prefs.TryGetValue(key, out value) ? value as string : string.Empty;
        }

        public static void SetString(string key, string value)
        {
            s_prefs[key] = value;
        }

        public static void SetInt(string key, int value)
        {
            s_prefs[key] = value;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            // Writes to standard error rather than Unity's log, keeping standard output for the
            // example's screen changes.
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    // Loads from the Resources folder beside the assemblies: text as TextAsset, images as Texture2D.
    public static class Resources
    {
        public static Object Load(string path)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string name = Path.GetFileName(path);
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, name + ".*") : new string[0];
            if (files.Length == 0)
            {
                return null;
            }
            if (Path.GetExtension(files[0]) == ".txt")
            {
                return new TextAsset { name = name, text = File.ReadAllText(files[0]) };
            }
            return new Texture2D(0, 0, TextureFormat.ARGB32, false) { name = name };
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }
    }

    // Fetches an http(s) URL on a task; the coroutine that yields it resumes when it is done.
    public class WWW
    {
        private static readonly HttpClient s_client = new HttpClient();
        private readonly Task<byte[]> m_task;

        public WWW(string url)
        {
            m_task = Task.Run(async () =>
            {
                using (HttpResponseMessage response = await s_client.GetAsync(url))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsByteArrayAsync();
                }
            });
        }

        public bool isDone { get { return m_task.IsCompleted; } }
        public string error { get { return m_task.IsFaulted ? m_task.Exception.GetBaseException().Message : null; } }
        public byte[] bytes { get { return m_task.IsCompletedSuccessfully ? m_task.Result : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public AssetBundle assetBundle { get { return null; } }
    }
}
