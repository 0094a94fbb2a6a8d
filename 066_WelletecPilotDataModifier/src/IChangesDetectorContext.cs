/*
 * Context for change detection. It supplies metadata, the acting person, the type cache and object
 * security, asynchronous object lookup and access checks, and RequestChanging, which returns a
 * DObject for an object. It can also walk the children under a root id with a ChildrenTraverser.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.Threading.Tasks;

    using Welletec.Pilot.DataClasses;

    public interface IChangesDetectorContext
    {
        INMetadata Metadata { get; }
        INPerson Person { get; }

        Task<INObject> GetObjectAsync(Guid id);
        DObject RequestChanging(INObject obj);
        Task TraverseChildrenAsync(Guid rootId, ChildrenTraverser traverser);
        Task<AccessLevel> CheckAccessAsync(INObject obj);
        TypeCache TypeCache { get; }
        IObjectSecurity ObjectSecurity { get; }
    }
}
