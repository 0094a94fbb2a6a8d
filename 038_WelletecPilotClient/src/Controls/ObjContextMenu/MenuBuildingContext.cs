/*
 * Wraps an existing context menu builder together with a context wrapper, so code that builds a
 * menu can reach the projections repository and the task types service while it adds items. Each
 * builder method here passes its arguments straight to the wrapped _builder and returns that
 * builder's result unchanged. Items, separators and counts therefore all live in that one builder.
 * Derived classes supply the actual menu content, and the two fields are set once in the
 * constructor and never reassigned.
 */
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.ObjContextMenu
{
    public abstract class MenuBuildingContext : IContextMenuBuilder
    {
        /// <summary>
        /// Receives every forwarded call; the constructor does not check it for null, so a null
        /// builder throws only on the first forwarded call.
        /// </summary>
        protected readonly IContextMenuBuilder _builder;
        protected readonly IContextWrapper _context;

        protected MenuBuildingContext(IContextMenuBuilder builder, IContextWrapper context)
        {
            _builder = builder;
            _context = context;
        }
        /// <summary>
        /// Calls GetRepository on every read instead of caching the result, so callers get whatever
        /// the context wrapper returns at that moment.
        /// </summary>
        public IProjectionsRepository Repository => _context.GetRepository();

        public ITaskTypesService TaskTypesService => _context.TaskTypesService;

        public void AddSeparator()
        {
            _builder.AddSeparator();
        }

        public void AddSeparator(int index)
        {
            _builder.AddSeparator(index);
        }

        public IMenuItemBuilder AddItem(string name)
        {
            return _builder.AddItem(name);
        }

        public ICheckableMenuItemBuilder AddCheckableItem(string name)
        {
            return _builder.AddCheckableItem(name);
        }

        public ICompareToggleMenuItemBuilder AddCompareToggleItem(string name)
        {
            return _builder.AddCompareToggleItem(name);
        }

        public IMenuItemBuilder AddMoreItem(string name)
        {
            return _builder.AddMoreItem(name);
        }

        public IVersionableMenuItemBuilder AddVersionableItem(string name)
        {
            return _builder.AddVersionableItem(name);
        }

        public IMenuItemBuilder InsertItem(string name, int index)
        {
            return _builder.InsertItem(name, index);
        }

        public ICheckableMenuItemBuilder InsertCheckableItem(string name, int index)
        {
            return _builder.InsertCheckableItem(name, index);
        }

        public IEnumerable<string> GetItemNames(string name = null)
        {
            return _builder.GetItemNames(name);
        }

        public IContextMenuBuilder GetItem(string name)
        {
            return _builder.GetItem(name);
        }

        public IMenuItemBuilder GetItemBuilder(string name)
        {
            return _builder.GetItemBuilder(name);
        }

        public bool IsEmpty()
        {
            return _builder.IsEmpty();
        }
        
        public void Clear()
        {
            _builder.Clear();
        }

        public void RemoveItemAt(int index)
        {
            _builder.RemoveItemAt(index);
        }

        public int Count => _builder.Count;
    }
}
