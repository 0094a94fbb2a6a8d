/*
 * Resolves a dotted member path such as "Owner.Name" against an object by walking public
 * properties one level at a time. The chain of PropertyInfo objects is built from the runtime type
 * of the first non-null object passed to Resolve and then reused for every later call, so later
 * objects must expose the same property chain. A null value anywhere along the path yields null
 * instead of an exception.
 */
using Welletec.Pilot.Common;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class MemberPathPropertyResolver : IPropertyResolver
    {
        private readonly string _memberPath;
        public MemberPathPropertyResolver(string memberPath)
        {
            _memberPath = memberPath;
        }

        /// <summary>
        /// Stays null until the first Resolve with a non-null object.
        /// </summary>
        private List<System.Reflection.PropertyInfo> _properties=null;
        private void InitProperties(object source)
        {
            
            // Once the chain is cached, the type of a later source object is not checked again.
            if (_properties != null)
            {
                return;
            }

            _properties = new List<System.Reflection.PropertyInfo>();
            Type type = source.GetType();

            // Example: "Owner.Name" splits into "Owner" then "Name", giving two properties in the
            // chain.
            string[] deepProps = _memberPath.Split('.');

            foreach (string propertyName in deepProps)
            {                
                System.Reflection.PropertyInfo pi = type.GetProperty(propertyName);
                // A missing segment throws, and the message names the full path and the source
                // type.
                if (pi == null)
                    throw new InvalidOperationException("MemberPath "+_memberPath+" is not resolved on type " + source.GetType().Name);
                _properties.Add(pi);
                // Each next segment is looked up on the declared property type, not on the runtime
                // type of the value, so a property that exists only on a derived type is not
                // found.
                type = pi.PropertyType;
            }
        }

        public object Resolve(object obj)
        {
            if (obj==null)
            {
                return null;
            }
            InitProperties(obj);
            object rtValue = obj;

            foreach (System.Reflection.PropertyInfo pi in _properties)
            {
                if (rtValue == null)
                {
                    return null;
                }
                // Example: for "Owner.Name" with a null Owner, this step stores null, and the next
                // iteration returns null before Name is read.
                rtValue = pi.GetValue(rtValue);
            }
            return rtValue;
        }
    }
}
