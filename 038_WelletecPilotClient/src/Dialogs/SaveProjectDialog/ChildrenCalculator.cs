using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    /// <summary>
    /// Counts the objects an export of source files goes through: the root's children that pass
    /// the filter and all that stands below them, walked through asynchronous loads as
    /// DocumentCalculator walks a tree. CalculationFinished is raised once, when no load is pending
    /// (false when a load failed); ChildrenCount holds the count then.
    /// </summary>
    public class ChildrenCalculator
    {
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IObject _root;
        private readonly ITypeFilter _filter;
        private readonly List<Guid> _visitedList = new List<Guid>();
        private bool _isAllTreePassed;

        public ChildrenCalculator(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher, IObject root, ITypeFilter filter)
        {
            _repository = repository;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _root = root;
            _filter = filter;
        }

        public event EventHandler<CalculationObjectsEventArgs> CalculationFinished;

        public int ChildrenCount { get; private set; }

        public void CalcSourceFiles()
        {
            ChildrenCount = 0;
            _isAllTreePassed = false;
            _visitedList.Clear();

            var ids = _root.Source.Children.Filter(_filter).ToList();
            if (ids.Count == 0)
            {
                _isAllTreePassed = true;
                CalculationFinished?.Invoke(this, new CalculationObjectsEventArgs(true));
                return;
            }
            CalcChildren(ids, _root.Id);
        }

        private void CalcChildren(IList<Guid> ids, Guid parentId)
        {
            Action<IEnumerable<IObject>> callback = objects =>
            {
                foreach (var obj in objects.ToList())
                {
                    // Ids are pending until their object arrives; the list empties only after the
                    // last load, since children are registered before their own load starts.
                    _visitedList.Remove(parentId);
                    if (_visitedList.Remove(obj.Id))
                        ChildrenCount++;

                    var children = obj.Children.Select(x => x.ObjectId).ToList();
                    if (children.Count > 0)
                        CalcChildren(children, obj.Id);
                }

                if (_visitedList.Count == 0 && !_isAllTreePassed)
                {
                    _isAllTreePassed = true;
                    CalculationFinished?.Invoke(this, new CalculationObjectsEventArgs(true));
                }
            };

            _visitedList.AddRange(ids);
            var loader = new SimultaneousLoader(new ObjectsLoader(_repository, _connectionListener, _dispatcher));
            loader.Load(ids, callback, () => CalculationFinished?.Invoke(this, new CalculationObjectsEventArgs(false)));
        }
    }
}
