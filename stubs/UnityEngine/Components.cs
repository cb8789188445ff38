// Stand-in for UnityEngine's GameObject, Component, Behaviour, MonoBehaviour, Transform and
// coroutines (Unity can't run here): only what the project calls. The Host sends the messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Scene object: name, active flag, layer, tag, a Transform and components.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool activeSelfValue = true;

        public GameObject(string name = "New Game Object")
        {
            objectName = name;
            Attach(new Transform());
            Host.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelfValue;

        /// <summary>
        /// Active itself and all its parents are active.
        /// </summary>
        public bool activeInHierarchy => activeSelfValue && (transform.parentT is null || transform.parentT.gameObject.activeInHierarchy);

        /// <summary>
        /// Components below get Awake/OnEnable or OnDisable as Unity sends them.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
            {
                return;
            }
            activeSelfValue = value;
            Host.Refresh(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// On an active object a MonoBehaviour gets Awake and OnEnable at once.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            Host.Refresh(this);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b)
            {
                Host.behaviours.Add(b);
            }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Depth first, this object first; only active objects unless includeInactive.
        /// </summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return new T[0];
            }
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
    }

    /// <summary>
    /// Something attached to a GameObject.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    /// <summary>
    /// Base of scripts. The Host calls their Awake, OnEnable, Start, Update, LateUpdate,
    /// OnDisable, OnDestroy and OnApplicationQuit methods (any access, no parameters) as Unity
    /// does.
    /// </summary>
    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;
        internal bool live;

        /// <summary>
        /// Runs routine at once up to its first yield, then after each frame's Updates. It may
        /// yield null (next frame) or a Coroutine (resumes as soon as that one ends).
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, routine = routine };
            Host.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Host.coroutines.Where(c => ReferenceEquals(c.owner, this)).ToArray())
            {
                c.Stop();
            }
        }
    }

    /// <summary>
    /// A running coroutine; yielding it waits until it has finished.
    /// </summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal Coroutine waitingOn;
        internal int resumeFrame;

        internal Coroutine()
        {
        }

        /// <summary>
        /// Runs the routine to its next yield; when it ends, the coroutines waiting for it go on
        /// at once.
        /// </summary>
        internal void Step()
        {
            while (!done)
            {
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Host.LogException(e);
                    more = false;
                }
                if (done)
                {
                    return;
                }
                if (!more)
                {
                    Stop();
                    foreach (Coroutine waiter in Host.coroutines.Where(c => c.waitingOn == this).ToArray())
                    {
                        waiter.Step();
                    }
                    return;
                }
                waitingOn = routine.Current as Coroutine;
                resumeFrame = Time.frameCount + 1;
                if (waitingOn?.done != true)
                {
                    return;
                }
            }
        }

        internal void Stop()
        {
            done = true;
            Host.coroutines.Remove(this);
        }
    }

    /// <summary>
    /// Position, rotation and scale relative to the parent; world values follow the parent chain.
    /// </summary>
    public class Transform : Component
    {
        [SerializeField] private Vector3 m_LocalPosition;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;
        internal Transform parentT;
        internal readonly List<Transform> children = new();

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set
            {
                m_LocalPosition = value;
            }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set
            {
                m_LocalRotation = value;
            }
        }

        public Vector3 localScale
        {
            set
            {
                m_LocalScale = value;
            }
        }

        public Vector3 position
        {
            get { return parentT is null ? m_LocalPosition : parentT.TransformPoint(m_LocalPosition); }
            set
            {
                m_LocalPosition = parentT is null ? value : parentT.InverseTransformPoint(value);
            }
        }

        public Quaternion rotation
        {
            get { return parentT is null ? m_LocalRotation : parentT.rotation * m_LocalRotation; }
            set
            {
                m_LocalRotation = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
            }
        }

        /// <summary>
        /// Product of the scales up the chain (ignores skew from rotated parents).
        /// </summary>
        public Vector3 lossyScale => parentT is null ? m_LocalScale : Vector3.Scale(parentT.lossyScale, m_LocalScale);

        public Vector3 eulerAngles
        {
            set
            {
                rotation = Quaternion.Euler(value);
            }
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, position);
            return parentT is null ? p : parentT.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(m_LocalRotation) * ((parentT is null ? position : parentT.InverseTransformPoint(position)) - m_LocalPosition);
            return new Vector3(p.x / m_LocalScale.x, p.y / m_LocalScale.y, p.z / m_LocalScale.z);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
        }

        public Transform parent => parentT;

        /// <summary>
        /// Reparents; with worldPositionStays the world position, rotation and scale are kept.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 p = position, s = lossyScale, ps = parent is null ? Vector3.one : parent.lossyScale;
            Quaternion r = rotation;
            Attach(parent);
            if (worldPositionStays)
            {
                (position, rotation, localScale) = (p, r, new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z));
            }
            Host.Refresh(gameObject);
        }

        internal void Attach(Transform parent)
        {
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
        }

        /// <summary>
        /// Enumerates the direct children.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }
}
