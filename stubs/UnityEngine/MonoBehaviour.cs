// Stand-in for Unity's API: MonoBehaviour with the messages found by name, as Unity finds them,
// and coroutines resumed by Engine.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> _all = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();

        internal bool _awoken;
        internal bool _enabled;
        internal bool _started;
        private readonly List<Coroutine> _coroutines = new List<Coroutine>();

        /// <summary>
        /// Calls the message method if the script has one; an exception is logged and the frame
        /// goes on, as in Unity.
        /// </summary>
        internal void Send(string message)
        {
            MethodInfo method;
            if (!_messages.TryGetValue((GetType(), message), out method))
            {
                for (Type type = GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                _messages[(GetType(), message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // A coroutine starts even on an inactive behaviour, unlike Unity, which refuses to
            // start a coroutine on an inactive object.
            Coroutine coroutine = new Coroutine(routine);
            _coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            coroutine._done = true;
        }

        internal void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in _coroutines)
            {
                coroutine._done = true;
            }
            _coroutines.Clear();
        }

        internal void ResumeCoroutines()
        {
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                if (_enabled && !coroutine._done && Time.frameCount > coroutine._yieldFrame && Time._time >= coroutine._resumeTime)
                {
                    coroutine.Step();
                }
            }
            _coroutines.RemoveAll(coroutine => coroutine._done);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly IEnumerator _routine;
        internal bool _done;
        internal int _yieldFrame;
        internal double _resumeTime;

        internal Coroutine(IEnumerator routine)
        {
            _routine = routine;
        }

        /// <summary>
        /// Runs to the next yield: null waits one frame, WaitForSeconds that much Time.
        /// </summary>
        internal void Step()
        {
            try
            {
                if (!_routine.MoveNext())
                {
                    _done = true;
                    return;
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                _done = true;
                return;
            }
            _yieldFrame = Time.frameCount;
            // Any other yielded value, a Coroutine included, only waits one frame; Unity waits for
            // a yielded Coroutine to finish.
            WaitForSeconds wait = _routine.Current as WaitForSeconds;
            _resumeTime = wait == null ? 0 : Time._time + wait._seconds;
        }
    }
}
