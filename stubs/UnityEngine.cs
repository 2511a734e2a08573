// Stand-in for Unity's API, which needs the engine to run: only what is called.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // An object is known from its creation until it is destroyed.
        private static List<Object> live = new List<Object>();

        public Object() => live.Add(this);

        public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().ToArray();

        // As in Unity, destroying an object calls its OnDestroy, private or not.
        public static void Destroy(Object o)
        {
            if (live.Remove(o))
            {
                o.GetType().GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(o, null);
            }
        }
    }

    public class Transform
    {
        public Vector3d position;
    }

    public class MonoBehaviour : Object
    {
        public Transform transform = new Transform();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}
