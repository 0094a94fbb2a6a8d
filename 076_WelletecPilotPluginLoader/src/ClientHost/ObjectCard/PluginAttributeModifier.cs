/*
 * Sends every typed SetValue overload down one path that writes the value into the object card
 * context and then announces the change. The context is updated only for attribute names it
 * already holds, so unknown names are never added, yet ValueChanged still fires for them. The
 * event runs on a thread-pool task, so subscribers cannot assume the caller's thread, nor that
 * their handler has finished when SetValue returns.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.PluginLoader.ClientHost.ObjectCard
{
    public class PluginAttributeModifier : IAttributeModifier, IDisposable
    {
        private readonly ObjectCardContext _context;

        public EventHandler<PluginAttributeChangeEventArgs> ValueChanged;

        public PluginAttributeModifier(ObjectCardContext context)
        {
            _context = context;
        }

        public void SetValue(string name, string value)
        {
            UpdateContextValue(name, value);
        }

        public void SetValue(string name, long value)
        {
            UpdateContextValue(name, value);
        }

        public void SetValue(string name, double value)
        {
            UpdateContextValue(name, value);
        }

        public void SetValue(string name, DateTime value)
        {
            UpdateContextValue(name, value);
        }

        public void SetValue(string name, decimal value)
        {
            UpdateContextValue(name, value);
        }

        public void SetValue(string name, Guid value)
        {
            UpdateContextValue(name, value);
        }

        public void SetValue(string name, int[] value)
        {
            UpdateContextValue(name, value);
        }

        public void SetValue(string name, Guid[] value)
        {
            UpdateContextValue(name, value);
        }

        public void SetValue(string name, string[] value)
        {
            UpdateContextValue(name, value);
        }

        /// <summary>
        /// Taking the value as object lets all nine overloads share this method; e.g. SetValue("X",
        /// 5L) stores a boxed long under "X" if that key is present.
        /// </summary>
        private void UpdateContextValue(string name, object value)
        {
            if (_context.AttributesValues.ContainsKey(name))
            {
                _context.AttributesValues[name] = value;
            }
            // The delegate is copied first so the null check and the call use the same handler
            // list; a null copy means no one is listening and no task is started.
            var handler = ValueChanged;
            if (handler != null)
            {
                var args = new PluginAttributeChangeEventArgs(name, value);
                Task.Run(() => handler(this, args));    // async raise
            }
        }

        public void Dispose()
        {
        }
    }
}
