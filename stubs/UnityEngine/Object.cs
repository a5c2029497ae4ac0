// Stand-in for Unity's API: Object, GameObject, Component and Transform, with only the members
// the scripts call. Not the engine: nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;

        public string name { get; set; }

        // A destroyed object compares equal to null and is false, as in Unity.
        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj._destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (!a || !b)
            {
                return !a && !b;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Empty in this stub; Unity keeps the target's hierarchy alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            // Destruction happens at once, where Unity delays it until after the current Update
            // loop. A destroyed component is only flagged and stays in its object's component
            // list, while Unity removes it.
            if (obj is GameObject go)
            {
                go.DestroyTree();
            }
            else
            {
                obj._destroyed = true;
            }
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Passes true where Unity's two-argument overload uses false; SetParent here ignores
            // the flag, so both give the same result.
            return Instantiate(original, parent, true);
        }

        /// <summary>
        /// Clones the whole hierarchy of the original. References to objects inside it point at
        /// their clones; an active clone gets Awake and OnEnable once it is parented.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = source.CloneTree(map);
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component)
                {
                    Serialized.CopyFields(pair.Key, pair.Value, map);
                }
            }
            clone.transform.SetParent(parent, worldPositionStays);
            return (T)map[original];
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get { return _parent; }
        }

        public int childCount
        {
            get { return _children.Count; }
        }

        public Transform GetChild(int index)
        {
            return _children[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Attach(parent);
            gameObject.UpdateActivation();
        }

        internal void Attach(Transform parent)
        {
            if (_parent != null)
            {
                _parent._children.Remove(this);
            }
            _parent = parent;
            if (parent != null)
            {
                parent._children.Add(this);
            }
        }

        public void SetSiblingIndex(int index)
        {
            if (_parent == null)
            {
                return;
            }
            _parent._children.Remove(this);
            _parent._children.Insert(Math.Min(index, _parent._children.Count), this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }
}
