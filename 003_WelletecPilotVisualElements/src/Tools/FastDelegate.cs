/*
 * Turns a PropertyInfo's getter into a Func<TTarget, object>. The property type is known only at
 * run time, so the public method finds its private generic helper by name, closes it over TTarget
 * and the property type, and invokes it. The helper binds the getter as a typed delegate and wraps
 * it in a lambda that boxes the result to object.
 */
using System;
using System.Reflection;


// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VisualElements.Tools
{
    public static class FastDelegate
    {
        public static Func<TTarget, object> ConvertPropertyToDelegate<TTarget>(PropertyInfo property)
        {
            // The string must match the private helper's name exactly, or GetMethod returns null
            // and the next line throws.
            var method = typeof (FastDelegate).GetMethod("ConvertPropertyToDelegateGeneric", BindingFlags.NonPublic | BindingFlags.Static);
            var generic = method.MakeGenericMethod(new[] {typeof(TTarget), property.PropertyType});
            return (Func<TTarget, object>) generic.Invoke(null, new object[] {property});
        }

        private static Func<TTarget, object> ConvertPropertyToDelegateGeneric<TTarget, TReturn>(PropertyInfo property)
        {
            // Passing null as the target makes an open-instance delegate, where the TTarget
            // argument becomes the instance whose getter runs; GetGetMethod() finds only a public
            // getter.
            var func = (Func<TTarget, TReturn>) Delegate.CreateDelegate(typeof (Func<TTarget, TReturn>), null, property.GetGetMethod());
            return target => func(target);
        }
    }
}
