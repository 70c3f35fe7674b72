/*
 * Stand-in for the part of the Unity engine that the mod and the start reach: objects with a name,
 * GameObjects holding components, MonoBehaviour messages (Awake on AddComponent, a frame through
 * SendMessage("Update"), OnDestroy on Destroy), transforms and vectors. Not Unity itself.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>Destroying a GameObject destroys its components, each told through OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Component component in go.m_components.ToArray()) Destroy(component);
                return;
            }
            if (obj is Component c)
            {
                c.gameObject?.m_components.Remove(c);
                Message(c, "OnDestroy");
            }
        }

        /// <summary>Calls a message method such as Awake or Update by name, private or not, as the engine does.</summary>
        internal static void Message(Component component, string method)
        {
            MethodInfo m = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m?.Invoke(component, null);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        /// <summary>The engine creates the component and calls its Awake.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            m_components.Add(component);
            Message(component, "Awake");
            return component;
        }

        /// <summary>Calls the named method on every component, e.g. "Update" for one frame.</summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in m_components.ToArray()) Message(component, methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        /// <summary>A component made without a GameObject gets one of its own, so it always has a place.</summary>
        public Transform transform => (gameObject ?? (gameObject = new GameObject(name))).transform;
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public struct Vector2
    {
        public float x, y;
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

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
