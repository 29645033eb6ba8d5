// Stand-in for the Unity engine: Object, GameObject, the component classes and Instantiate/Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Object has no == override here, so a destroyed object does not compare equal to null as it
    /// does in Unity.
    /// </summary>
    public class Object
    {
        private string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component from)
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            copy.transform.SetParent(parent);
            copy.SetActive(source.activeSelf);
            return (T)map[original];
        }

        public static void Destroy(Object obj)
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            // The whole GameObject is queued even when a component is passed, whereas Unity's
            // Destroy on a component removes only that component.
            if (go != null && !Engine.PendingDestroys.Contains(go))
            {
                Engine.PendingDestroys.Add(go);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.active = false;
            map[source] = go;
            map[source.transform] = go.transform;
            for (int i = 1; i < source.components.Count; i++)
            {
                map[source.components[i]] = go.AddComponent(source.components[i].GetType());
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(go.transform);
                childCopy.active = child.gameObject.activeSelf;
            }
            return go;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Any public or SerializeField field is copied whatever its type, including
                    // types such as Dictionary that Unity does not serialize and so leaves at
                    // their initial values in a clone.
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly && (field.Attributes & FieldAttributes.NotSerialized) == 0
                        && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        field.SetValue(to, Remap(field.GetValue(from), map));
                    }
                }
            }
        }

        /// <summary>
        /// Only Object references and arrays are remapped or copied. Any other reference, such as a
        /// List, is shared by original and clone, while Unity's serialization-based copy gives the
        /// clone its own.
        /// </summary>
        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out var copy) ? copy : obj;
            }
            if (value is Array array)
            {
                var arrayCopy = (Array)array.Clone();
                if (!array.GetType().GetElementType().IsValueType)
                {
                    for (int i = 0; i < arrayCopy.Length; i++)
                    {
                        arrayCopy.SetValue(Remap(arrayCopy.GetValue(i), map), i);
                    }
                }
                return arrayCopy;
            }
            return value;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool destroyed;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.Roots.Add(transform);
            foreach (var type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform { get; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value != active)
            {
                bool was = activeInHierarchy;
                active = value;
                Engine.HierarchyChanged(this, was);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                Engine.Awaken(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var component in components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            if (activeInHierarchy)
            {
                CollectActive(found);
            }
            return found.ToArray();
        }

        private void CollectActive<T>(List<T> found)
        {
            found.AddRange(GetComponents<T>());
            foreach (var child in transform.children)
            {
                if (child.gameObject.active)
                {
                    child.gameObject.CollectActive(found);
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so setting it calls no OnEnable or OnDisable as Unity's property
        /// does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Engine.Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        /// <summary>
        /// These are plain fields not tied to the parent, so moving or reparenting a parent leaves
        /// its children where they are. In Unity, position is world space derived through the
        /// hierarchy.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform newParent)
        {
            if (newParent == parentTransform)
            {
                return;
            }
            bool was = gameObject.activeInHierarchy;
            Siblings.Remove(this);
            parentTransform = newParent;
            Siblings.Add(this);
            Engine.HierarchyChanged(gameObject, was);
        }

        public void SetAsFirstSibling()
        {
            Siblings.Remove(this);
            Siblings.Insert(0, this);
        }

        internal List<Transform> Siblings
        {
            get { return parentTransform != null ? parentTransform.children : Engine.Roots; }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
