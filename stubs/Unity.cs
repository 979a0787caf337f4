// Stand-in for the Unity engine (UnityEngine, UnityEngine.AddressableAssets): objects, game objects
// with components, and the lookups the plug-in makes. Only what the plug-in and the host example
// call; no engine, no rendering.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // Every object made so far, for Resources.FindObjectsOfTypeAll.
        internal static readonly List<Object> all = new List<Object>();

        public Object() { all.Add(this); }

        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.all.OfType<T>().ToArray();
    }

    public class ScriptableObject : Object { }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name => gameObject.name;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Creates the component on this object and calls its Awake, as Unity does.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
    }

    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // The loaded asset named like the key's file, without its extension.
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) where T : Object =>
            new AsyncOperationHandle<T> { Result = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(o => o.name == Path.GetFileNameWithoutExtension(key)) };
    }

    public struct AsyncOperationHandle<T>
    {
        public T Result;

        public T WaitForCompletion() => Result;
    }
}
