// Stand-in for the Unity engine: a plain replacement with only the members the parts call, so
// their code runs outside Unity. Coroutines run to their end at once.
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
        }

        public T AddComponent<T>() where T : MonoBehaviour
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            // Only Awake is run here. Unity would also call OnEnable and, before the next frame,
            // Start, which this stub never calls.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }

        public void StartCoroutine(IEnumerator routine)
        {
            // Yielded waits are passed over at once, whereas Unity resumes the routine on a later
            // frame.
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator inner)
                {
                    StartCoroutine(inner);
                }
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                return Directory.CreateDirectory(Path.Combine(local, "unity3d", AppDomain.CurrentDomain.FriendlyName)).FullName;
            }
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
    }
}
