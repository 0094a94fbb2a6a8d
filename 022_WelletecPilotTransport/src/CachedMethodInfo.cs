/*
 * Caches reflection facts about one interface method, keyed by MethodInfo, so the marshalling code
 * can read them cheaply on every call. The constructor works out whether the method returns a Task
 * and what the unwrapped result type is. It also picks the concrete types its parameters and
 * result are deserialized as, turning read-only collection interfaces into List<T>. Generic List
 * and Dictionary types found this way are added once to the shared TransportSerializer model. For
 * Task<T> results it compiles a delegate that turns a Task of raw bytes into a Task<T> by awaiting
 * and deserializing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using ProtoBuf.Meta;

namespace Welletec.Pilot.Transport
{
    public class CachedMethodInfo
    {
        /// <summary>
        /// Process-wide cache. Under contention GetOrAdd may run the constructor more than once for
        /// one method, but only one instance is stored and returned.
        /// </summary>
        private static readonly ConcurrentDictionary<MethodInfo, CachedMethodInfo> CachedMethods = new ConcurrentDictionary<MethodInfo, CachedMethodInfo>();
        private readonly MethodInfo _mi;
        /// <summary>
        /// Set only when the method returns Task&lt;T&gt;, and null otherwise, so the Task overload
        /// of DeserializeByReturnType requires a Task&lt;T&gt; method.
        /// </summary>
        private readonly Func<Task<byte[]>, Func<byte[], object>, object> _taskDecoratorDelegate;
        /// <summary>
        /// Types already added to TransportSerializer.Model. Every access goes through
        /// lock(_registeredTypes), so concurrent constructors add each type to the model at most
        /// once.
        /// </summary>
        private static readonly HashSet<Type> _registeredTypes = new HashSet<Type>();

        public static CachedMethodInfo FromMethod(MethodInfo mi)
        {
            return CachedMethods.GetOrAdd(mi, x => new CachedMethodInfo(x));
        }

        private CachedMethodInfo(MethodInfo mi)
        {
            _mi = mi;
            // Task and Task<T> both count as async, and the generic return type tells them apart:
            // Task<int> gives IsAsync and IsAsyncWithResult both true and BaseReturnType int.
            IsAsync = typeof(Task).IsAssignableFrom(mi.ReturnType);
            IsAsyncWithResult = IsAsync && mi.ReturnType.IsGenericType;
            ReturnType = mi.ReturnType;
            BaseReturnType = GetBaseReturnType();
            BaseReturnTypeForDeserialization = GetTypeForDeserialization(BaseReturnType);
            AsyncResultProperty = IsAsyncWithResult ? mi.ReturnType.GetProperty("Result") : null;
            AllowUnauthorizedCall = mi.GetCustomAttribute<AllowUnauthorizedCallAttribute>() != null;
            PreferCompressed = mi.GetCustomAttribute<PreferCompressedAttribute>() != null;

            var parameters = new List<CachedParameterInfo>();
            foreach (var p in _mi.GetParameters())
            {
                var t = GetTypeForDeserialization(p.ParameterType);
                var cp = new CachedParameterInfo(p.ParameterType, t, p.IsOptional);
                parameters.Add(cp);
            }
            Parameters = parameters;
            if (IsAsyncWithResult)
                _taskDecoratorDelegate = CompileDecorator(BaseReturnType);
        }

        public bool IsAsync { get; }
        public bool IsAsyncWithResult { get; }
        public PropertyInfo AsyncResultProperty { get; }
        public bool AllowUnauthorizedCall { get; }
        public bool PreferCompressed { get; }
        public Type ReturnType { get; }
        public Type BaseReturnType { get; }
        public Type BaseReturnTypeForDeserialization { get; }
        public IReadOnlyList<CachedParameterInfo> Parameters { get; }

        public object Invoke(object obj, object[] parameters) => _mi.Invoke(obj, parameters);

        /// <summary>
        /// True only for constructed List&lt;&gt; or Dictionary&lt;,&gt; types. Every other type,
        /// generic or not, is left out of registration.
        /// </summary>
        private static bool TypeShouldBeRegistered(Type type)
        {
            if (!type.IsGenericType)
                return false;
            if (type.GetGenericTypeDefinition() == typeof(List<>))
                return true;
            if (type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                return true;
            return false;
        }

        /// <summary>
        /// Awaiting first lets the task's exception propagate. Result is then read through
        /// reflection for Task&lt;T&gt;, and a plain Task yields null.
        /// </summary>
        public async Task<object> GetResultAsync(Task task)
        {
            await task;
            return IsAsyncWithResult
                ? AsyncResultProperty.GetValue(task)
                : null;
        }

        /// <summary>
        /// Examples: int stays int, Task gives null, and Task&lt;string&gt; gives string.
        /// </summary>
        private Type GetBaseReturnType()
        {
            if (!IsAsync)
                return ReturnType;
            if (!IsAsyncWithResult)
                return null;
            return ReturnType.GetGenericArguments().First();
        }

        /// <summary>
        /// Example: IReadOnlyList&lt;Foo&gt; becomes List&lt;Foo&gt;, which is a List&lt;&gt; and
        /// so is added to the model the first time it is seen. Later calls find it in
        /// _registeredTypes and skip the add.
        /// </summary>
        private static Type GetTypeForDeserialization(Type baseReturnType)
        {
            var result = GetTypeForDeserializationCore(baseReturnType);
            if (result != null && TypeShouldBeRegistered(result))
            {
                lock (_registeredTypes)
                {
                    if (_registeredTypes.Add(result))
                        TransportSerializer.Model.Add(result, false);
                }
            }
            return result;
        }

        /// <summary>
        /// Null stays null. Only IEnumerable&lt;T&gt;, IReadOnlyCollection&lt;T&gt; and
        /// IReadOnlyList&lt;T&gt; are swapped for List&lt;T&gt;, and arrays, IList&lt;T&gt; and
        /// everything else come back unchanged.
        /// </summary>
        private static Type GetTypeForDeserializationCore(Type baseReturnType)
        {
            if (baseReturnType == null)
                return null;
            if (baseReturnType.IsGenericType)
            {
                var type = baseReturnType.GetGenericTypeDefinition();
                if (type == typeof(IEnumerable<>) ||
                    type == typeof(IReadOnlyCollection<>) ||
                    type == typeof(IReadOnlyList<>))
                {
                    var genericType = baseReturnType.GetGenericArguments()[0];
                    return typeof(List<>).MakeGenericType(genericType);
                }
            }

            return baseReturnType;
        }

        /// <summary>
        /// Passes the byte-array overload below as the converter, so the object returned is a
        /// Task&lt;T&gt; matching the method's declared return type.
        /// </summary>
        public object DeserializeByReturnType(Task<byte[]> task)
        {
            return _taskDecoratorDelegate.Invoke(task, DeserializeByReturnType);
        }

        public object DeserializeByReturnType(byte[] bytes)
        {
            return TransportSerializer.Deserialize(bytes, BaseReturnTypeForDeserialization);
        }

        /// <summary>
        /// Builds a delegate that calls DecorateGenericAsync closed over baseReturnType, so callers
        /// get a real Task&lt;T&gt; without knowing T at compile time.
        /// </summary>
        private static Func<Task<byte[]>, Func<byte[], object>, object> CompileDecorator(Type baseReturnType)
        {
            var param0Exp = Expression.Parameter(typeof(Task<byte[]>), "task");
            var param1Exp = Expression.Parameter(typeof(Func<byte[], object>), "decorator");

            var decorateGenericMethodInfo = typeof(CachedMethodInfo)
                .GetMethod(nameof(DecorateGenericAsync), BindingFlags.NonPublic | BindingFlags.Static)?
                .MakeGenericMethod(baseReturnType);
            if (decorateGenericMethodInfo == null)
                throw new InvalidProgramException();

            return Expression
                .Lambda<Func<Task<byte[]>, Func<byte[], object>, object>>(
                    Expression.Call(decorateGenericMethodInfo, param0Exp, param1Exp),
                    param0Exp,
                    param1Exp)
                .Compile();
        }

        /// <summary>
        /// The cast unboxes or downcasts the deserialized object to TResult. ConfigureAwait(false)
        /// keeps the continuation off any captured context.
        /// </summary>
        private static async Task<TResult> DecorateGenericAsync<TResult>(Task<byte[]> task, Func<byte[], object> decorator)
        {
            var bytes = await task.ConfigureAwait(false);
            return (TResult)decorator(bytes);
        }
    }

    public class CachedParameterInfo
    {
        public CachedParameterInfo(Type parameterType, Type parameterTypeForDeserialization, bool isOptional)
        {
            ParameterType = parameterType;
            ParameterTypeForDeserialization = parameterTypeForDeserialization;
            IsOptional = isOptional;
        }

        public Type ParameterType { get; }
        public Type ParameterTypeForDeserialization { get; }
        public bool IsOptional { get; }
    }
}
