// Stand-in for FastSmartWeakEvent<T> of the JpLabs.CustomEvents library, which no registry
// serves: the members FastSmartWeakEventThreadSafe calls, with the same behaviour.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace JpLabs.CustomEvents.SmartWeakEvent
{
    /// <summary>
    /// An event whose handlers do not keep their targets alive: a handler on an instance is held
    /// through a weak reference and is dropped once that instance is collected. Handlers on
    /// static methods are held strongly. T must be a delegate type taking (object, EventArgs) or a
    /// subclass of EventArgs. Not synchronized.
    /// </summary>
    public sealed class FastSmartWeakEvent<T> where T : class
    {
        private readonly List<Entry> _entries = new List<Entry>();

        static FastSmartWeakEvent()
        {
            if (!typeof(T).IsSubclassOf(typeof(Delegate)))
                throw new ArgumentException("T must be a delegate type");
            var invoke = typeof(T).GetMethod("Invoke");
            var parameters = invoke?.GetParameters();
            if (parameters == null || parameters.Length != 2 || invoke.ReturnType != typeof(void)
                || parameters[0].ParameterType != typeof(object)
                || !typeof(EventArgs).IsAssignableFrom(parameters[1].ParameterType))
                throw new ArgumentException("T must be a delegate type taking (object, EventArgs) and returning void");
        }

        public void Add(T eh)
        {
            if (eh == null)
                return;
            foreach (var d in ((Delegate)(object)eh).GetInvocationList())
            {
                // A handler on a compiler-generated closure would lose its closure at once if held
                // weakly, so it is refused.
                if (d.Target != null && d.Method.DeclaringType != null
                    && d.Method.DeclaringType.IsDefined(typeof(CompilerGeneratedAttribute), false))
                    throw new ArgumentException("Cannot create weak event to anonymous method with closure.");
                _entries.Add(new Entry(d));
            }
        }

        /// <summary>
        /// Removes one entry for each handler in eh, the most recently added first.
        /// </summary>
        public void Remove(T eh)
        {
            if (eh == null)
                return;
            foreach (var d in ((Delegate)(object)eh).GetInvocationList())
            {
                for (var i = _entries.Count - 1; i >= 0; i--)
                {
                    var entry = _entries[i];
                    if (entry.Method == d.Method && entry.IsTarget(d.Target))
                    {
                        _entries.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Calls every live handler in the order added and drops those whose target was collected.
        /// </summary>
        public void Raise(object sender, EventArgs e)
        {
            var arguments = new[] { sender, e };
            foreach (var entry in _entries.ToArray())
            {
                if (!entry.TryGetTarget(out var target))
                {
                    _entries.Remove(entry);
                    continue;
                }

                try
                {
                    entry.Method.Invoke(target, arguments);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }

        public void Clear()
        {
            _entries.Clear();
        }

        private sealed class Entry
        {
            private readonly WeakReference _target;
            private readonly bool _isStatic;

            public Entry(Delegate handler)
            {
                Method = handler.Method;
                _isStatic = handler.Target == null;
                if (!_isStatic)
                    _target = new WeakReference(handler.Target);
            }

            public MethodInfo Method { get; }

            public bool TryGetTarget(out object target)
            {
                if (_isStatic)
                {
                    target = null;
                    return true;
                }
                target = _target.Target;
                return target != null;
            }

            public bool IsTarget(object target)
            {
                return _isStatic ? target == null : ReferenceEquals(_target.Target, target);
            }
        }
    }
}
