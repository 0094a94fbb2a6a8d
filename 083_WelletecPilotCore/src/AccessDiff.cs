/*
 * Computes which inheritable access records differ between two versions of an object and whether
 * its secret info changed. Create does all the comparison; an instance only holds the results.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public class AccessDiff
    {
        private readonly ReadOnlyCollection<AccessRecord> _add;
        private readonly ReadOnlyCollection<AccessRecord> _remove;
        private readonly bool _isSecretChanged;

        private AccessDiff(IList<AccessRecord> add, IList<AccessRecord> remove, bool isSecretChanged)
        {
            _add = new ReadOnlyCollection<AccessRecord>(add);
            _remove = new ReadOnlyCollection<AccessRecord>(remove);
            _isSecretChanged = isSecretChanged;
        }

        public ReadOnlyCollection<AccessRecord> Add => _add;

        public ReadOnlyCollection<AccessRecord> Remove => _remove;

        /// <summary>
        /// True only when no inheritable record was added or removed and the secret info is
        /// unchanged; this is the only place the secret flag is read.
        /// </summary>
        public bool IsEmpty => _add.Count == 0 && _remove.Count == 0 && !_isSecretChanged;

        public static AccessDiff Create(DObject oldObject, DObject newObject)
        {
            // Records whose inheritance is None are dropped, so changes to non-inheritable access
            // never appear in either list.
            var remove = oldObject.Access.Except(newObject.Access).Where(x => x.Access.Inheritance != AccessInheritance.None).ToList();
            var add = newObject.Access.Except(oldObject.Access).Where(x => x.Access.Inheritance != AccessInheritance.None).ToList();
            return new AccessDiff(add, remove, newObject.SecretInfo != oldObject.SecretInfo);
        }
    }
}
