// Stand-in for UnityEngine's Object, Component, Transform, GameObject and ScriptableObject (Unity
// engine, not rebuilt): named objects, GameObjects holding components in a Transform hierarchy,
// activation with Awake/OnEnable/OnDisable sent the way Unity sends them, and [RequireComponent].
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// This stub has no Destroy and no == overload, so a reference is null only when it really is
    /// null; Unity's Object overloads == so that a destroyed object also compares equal to null.
    /// </summary>
    public class Object
    {
        private string _name = "";

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return _name;
        }

        internal virtual void SetName(string value)
        {
            _name = value ?? "";
        }

        /// <summary>Like Unity: "Name (Full.Type.Name)".</summary>
        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }

    public class Component : Object
    {
        private GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject?.transform;

        /// <summary>A component shares the name of its GameObject, as in Unity.</summary>
        internal override string GetName()
        {
            return _gameObject != null ? _gameObject.name : base.GetName();
        }

        internal override void SetName(string value)
        {
            if (_gameObject != null)
            {
                _gameObject.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        public T GetComponent<T>()
        {
            return _gameObject != null ? _gameObject.GetComponent<T>() : default;
        }

        internal void AttachTo(GameObject owner)
        {
            _gameObject = owner;
        }
    }

    /// <summary>
    /// Only a position is kept (no rotation or scale), stored relative to the parent so that
    /// children follow their parent.
    /// </summary>
    public class Transform : Component
    {
        private Transform _parent;
        private readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition;

        internal Transform()
        {
        }

        public Transform parent => _parent;

        public int childCount => _children.Count;

        public Transform GetChild(int index)
        {
            // An out-of-range index throws the List's ArgumentOutOfRangeException here; Unity's
            // Transform.GetChild throws a UnityException ("Transform child out of bounds")
            // instead.
            return _children[index];
        }

        public Vector3 position
        {
            get
            {
                if (_parent == null)
                {
                    return _localPosition;
                }
                Vector3 p = _parent.position;
                // A world position is the plain sum of the local offsets up the chain. For
                // example, a child at local (1,0,0) under a parent at (2,0,0) is at (3,0,0). Unity
                // would also apply the parents' rotation and scale, which this stub does not keep.
                return new Vector3(p.x + _localPosition.x, p.y + _localPosition.y, p.z + _localPosition.z);
            }
            set
            {
                Vector3 p = _parent != null ? _parent.position : new Vector3(0, 0, 0);
                _localPosition = new Vector3(value.x - p.x, value.y - p.y, value.z - p.z);
            }
        }

        /// <summary>
        /// Keeps the world position, and sends OnEnable/OnDisable if the move changes whether the
        /// object is active in the hierarchy.
        /// </summary>
        public void SetParent(Transform parent)
        {
            if (parent == _parent)
            {
                return;
            }
            for (Transform t = parent; t != null; t = t._parent)
            {
                if (t == this)
                {
                    throw new InvalidOperationException("Cannot make " + name + " a child of itself or of its own descendant.");
                }
            }

            Vector3 worldPosition = position;
            bool wasActive = gameObject.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
            position = worldPosition;
            gameObject.OnHierarchyActivityMayHaveChanged(wasActive);
        }
    }

    public class GameObject : Object
    {
        private static readonly List<WeakReference<GameObject>> _live = new List<WeakReference<GameObject>>();

        private readonly List<Component> _components = new List<Component>();
        private readonly Transform _transform;
        private bool _activeSelf = true;

        public GameObject(string name) : this(name, true)
        {
        }

        /// <summary>Hidden objects (the host's own) are left out of the scene registry.</summary>
        internal GameObject(string name, bool registered)
        {
            this.name = name;
            _transform = new Transform();
            _transform.AttachTo(this);
            _components.Add(_transform);
            if (registered)
            {
                lock (_live)
                {
                    _live.RemoveAll(w => !w.TryGetTarget(out _));
                    _live.Add(new WeakReference<GameObject>(this));
                }
            }
        }

        public Transform transform => _transform;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = _transform.parent;
                return _activeSelf && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Adds any missing [RequireComponent] types first, then the component; if the object is
        /// active in the hierarchy a MonoBehaviour gets Awake then OnEnable at once.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == null)
            {
                throw new ArgumentNullException(nameof(componentType));
            }
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                throw new ArgumentException("AddComponent needs a concrete Component type, got " + componentType.FullName + ".");
            }
            if (componentType == typeof(Transform))
            {
                return _transform;
            }

            foreach (RequireComponentAttribute require in componentType.GetCustomAttributes(typeof(RequireComponentAttribute), true))
            {
                if (require.requiredType != null && FindComponent(require.requiredType) == null)
                {
                    AddComponent(require.requiredType);
                }
            }

            var component = (Component)Activator.CreateInstance(componentType, true);
            component.AttachTo(this);
            _components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                behaviour.Activate();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in _components)
            {
                if (component is T match)
                {
                    return match;
                }
            }
            return default;
        }

        /// <summary>
        /// Clears results, then adds every component that is a T on this object and its
        /// descendants, depth first; objects inactive in the hierarchy only with includeInactive.
        /// </summary>
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }
            results.Clear();
            CollectComponents(includeInactive, results);
        }

        private void CollectComponents<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component component in _components)
            {
                if (component is T match)
                {
                    results.Add(match);
                }
            }
            for (int i = 0; i < _transform.childCount; i++)
            {
                _transform.GetChild(i).gameObject.CollectComponents(includeInactive, results);
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            OnHierarchyActivityMayHaveChanged(wasActive);
        }

        internal Component FindComponent(Type type)
        {
            foreach (Component component in _components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        internal void OnHierarchyActivityMayHaveChanged(bool wasActive)
        {
            bool isActive = activeInHierarchy;
            if (isActive != wasActive)
            {
                PropagateActivity(isActive);
            }
        }

        /// <summary>Called when this object's activeInHierarchy has flipped; parents go first.</summary>
        private void PropagateActivity(bool active)
        {
            foreach (Component component in _components.ToArray())
            {
                if (activeInHierarchy != active)
                {
                    return; // a script message switched the object again; that call sent the rest
                }
                if (component is MonoBehaviour behaviour)
                {
                    if (active)
                    {
                        behaviour.Activate();
                    }
                    else
                    {
                        behaviour.Deactivate();
                    }
                }
            }
            for (int i = 0; i < _transform.childCount; i++)
            {
                GameObject child = _transform.GetChild(i).gameObject;
                if (child._activeSelf)
                {
                    child.PropagateActivity(active);
                }
            }
        }

        internal IEnumerable<MonoBehaviour> GetBehaviours()
        {
            foreach (Component component in _components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    yield return behaviour;
                }
            }
        }

        /// <summary>The registered GameObjects that are still alive, in creation order.</summary>
        internal static List<GameObject> GetLiveObjects()
        {
            var live = new List<GameObject>();
            lock (_live)
            {
                foreach (WeakReference<GameObject> reference in _live)
                {
                    if (reference.TryGetTarget(out GameObject go))
                    {
                        live.Add(go);
                    }
                }
            }
            return live;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        /// <summary>Creates the instance and sends it Awake then OnEnable, as Unity does.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                throw new ArgumentException("CreateInstance needs a concrete ScriptableObject type, got " + type.FullName + ".");
            }
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            ScriptMessages.Send(instance, "Awake");
            ScriptMessages.Send(instance, "OnEnable");
            return instance;
        }
    }
}
