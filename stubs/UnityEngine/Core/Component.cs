// Stand-in for the engine's Component, Behaviour and MonoBehaviour: lifecycle messages called by name,
// coroutines and Invoke by method name, run by the player loop.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectValue;
        // Lifecycle state kept by the player loop.
        internal bool awoken;
        internal bool started;
        internal bool enabledCalled;

        public GameObject gameObject => gameObjectValue;
        public Transform transform => gameObjectValue?.transform;

        public override string name
        {
            get => gameObjectValue != null ? gameObjectValue.name : base.name;
            set { if (gameObjectValue != null) gameObjectValue.name = value; else base.name = value; }
        }

        public string tag
        {
            get => gameObjectValue.tag;
            set => gameObjectValue.tag = value;
        }

        /// <summary>
        /// Only the strings are compared here, so a tag that is not defined just gives false. Unity
        /// reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => gameObjectValue.tag == tag;

        public T GetComponent<T>() => gameObjectValue.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectValue.GetComponent(type);
        public Component GetComponent(string type) => gameObjectValue.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObjectValue.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObjectValue.GetComponents<T>();
        public Component[] GetComponents(Type type) => gameObjectValue.GetComponents(type);
        public T GetComponentInChildren<T>() => gameObjectValue.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObjectValue.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => gameObjectValue.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => gameObjectValue.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectValue.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObjectValue.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => gameObjectValue.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObjectValue.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => gameObjectValue.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObjectValue.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObjectValue.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObjectValue.BroadcastMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                PlayerLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => enabledValue && gameObjectValue != null && gameObjectValue.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var routine = Messages.Invoke(this, methodName, value == null ? null : new[] { value }) as IEnumerator;
            return routine == null ? null : Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, routine);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);
        public void StopCoroutine(string methodName) => Coroutines.Stop(this, methodName);
        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time, -1f);
        /// <summary>
        /// In this stub a repeatRate of zero or less makes this a single call, because Invokes.Step
        /// repeats only a positive rate. Unity rejects a rate that small with an exception.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Invokes.Add(this, methodName, time, repeatRate);
        public void CancelInvoke() => Invokes.Cancel(this, null);
        public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);
        public bool IsInvoking() => Invokes.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => Invokes.IsInvoking(this, methodName);
    }
}
