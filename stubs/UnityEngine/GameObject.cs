// Stand-in for Unity's API: GameObject keeps its components and sends the messages Unity sends
// when it is activated, deactivated or destroyed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> _all = new List<GameObject>();

        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        // Every object gets a RectTransform, so UI code may cast any transform to one.
        public GameObject(string name)
        {
            this.name = name;
            Attach(new RectTransform());
            _all.Add(this);
        }

        public Transform transform
        {
            get { return (Transform)_components[0]; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return _activeSelf && !_destroyed && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            UpdateActivation();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            Serialized.FillDefaults(component);
            UpdateActivation();
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in _components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            if (found != null)
            {
                return found;
            }
            // This object and its children are searched even when inactive, unlike Unity, whose
            // GetComponentInChildren skips components on inactive objects unless includeInactive
            // is true.
            foreach (Transform child in transform._children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour._all.Add(behaviour);
            }
        }

        internal List<GameObject> Tree()
        {
            List<GameObject> tree = new List<GameObject> { this };
            for (int i = 0; i < tree.Count; ++i)
            {
                foreach (Transform child in tree[i].transform._children)
                {
                    tree.Add(child.gameObject);
                }
            }
            return tree;
        }

        /// <summary>
        /// Brings every behaviour under this object in line with its activity: Awake the first
        /// time it is active, OnEnable each time it becomes active, coroutines stopped when not.
        /// </summary>
        internal void UpdateActivation()
        {
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject go in Tree())
            {
                foreach (Component component in go._components)
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        behaviours.Add(behaviour);
                    }
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                bool active = !behaviour._destroyed && behaviour.gameObject.activeInHierarchy;
                if (active && !behaviour._enabled)
                {
                    if (!behaviour._awoken)
                    {
                        behaviour._awoken = true;
                        behaviour.Send("Awake");
                        if (!behaviour.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                    }
                    behaviour._enabled = true;
                    behaviour.Send("OnEnable");
                }
                else if (!active && behaviour._enabled)
                {
                    // No OnDisable is sent when a behaviour goes inactive, unlike Unity, which
                    // calls it.
                    behaviour._enabled = false;
                    behaviour.StopAllCoroutines();
                }
            }
        }

        internal void DestroyTree()
        {
            transform.Attach(null);
            List<GameObject> tree = Tree();
            foreach (GameObject go in tree)
            {
                go._destroyed = true;
                _all.Remove(go);
                foreach (Component component in go._components)
                {
                    component._destroyed = true;
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component component in go._components)
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        // Only OnDestroy is sent; Unity also calls OnDisable on enabled behaviours
                        // before OnDestroy.
                        behaviour._enabled = false;
                        behaviour.StopAllCoroutines();
                        MonoBehaviour._all.Remove(behaviour);
                        if (behaviour._awoken)
                        {
                            behaviour.Send("OnDestroy");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies this hierarchy without parenting or activating it; map pairs each object and
        /// component with its copy.
        /// </summary>
        internal GameObject CloneTree(Dictionary<object, object> map)
        {
            // The copy keeps the source's name, where Unity's Instantiate adds "(Clone)" to the
            // root copy's name.
            GameObject clone = new GameObject(name);
            clone._activeSelf = _activeSelf;
            map[this] = clone;
            map[transform] = clone.transform;
            for (int i = 1; i < _components.Count; ++i)
            {
                Component copy = (Component)Activator.CreateInstance(_components[i].GetType());
                clone.Attach(copy);
                map[_components[i]] = copy;
            }
            foreach (Transform child in transform._children)
            {
                child.gameObject.CloneTree(map).transform.Attach(clone.transform);
            }
            return clone;
        }
    }
}
