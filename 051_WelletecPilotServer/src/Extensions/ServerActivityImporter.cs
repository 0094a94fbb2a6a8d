/*
 * Declares eight MEF importers, each of which collects every export of one server extension
 * contract through ImportMany and hands the collection out through GetImport. They share one
 * shape: the composition container fills the private field, then calls OnImportsSatisfied, which
 * turns the supplied sequence into a list so that later calls to GetImport enumerate the same
 * materialized instances. Before composition the field is null and GetImport returns null.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Extensions;

/// <summary>
/// Marked with ImportPartDefinitionType and implements IServerImportConstraint, which is how this
/// importer is tagged as a part definition importer for server activities.
/// </summary>
[ImportPartDefinitionType]
internal class ServerActivityImporter : IPartDefinitionImporterMany<IServerActivity>,
    IPartImportsSatisfiedNotification, IServerImportConstraint<IServerActivity>
{
    /// <summary>
    /// Filled by the container with all exports of IServerActivity; an empty sequence is supplied
    /// when there are no exports.
    /// </summary>
    [ImportMany(typeof (IServerActivity))]
    private IEnumerable<IServerActivity> _serverActivities;

    /// <summary>
    /// Returns the field as it stands, so callers get null if composition has not run yet.
    /// </summary>
    public IEnumerable<IServerActivity> GetImport() => _serverActivities;

    /// <summary>
    /// Called by MEF once all imports are set; the null-conditional keeps a null field null instead
    /// of throwing.
    /// </summary>
    public void OnImportsSatisfied()
    {
        _serverActivities = _serverActivities?.ToList();
    }
}

/// <summary>
/// Same pattern as above, for commit activities.
/// </summary>
[ImportPartDefinitionType]
internal class ServerCommitActivityImporter : IPartDefinitionImporterMany<IServerCommitActivity>,
    IPartImportsSatisfiedNotification, IServerImportConstraint<IServerCommitActivity>
{
    [ImportMany(typeof (IServerCommitActivity))]
    private IEnumerable<IServerCommitActivity> _serverActivities;

    public IEnumerable<IServerCommitActivity> GetImport() => _serverActivities;

    public void OnImportsSatisfied()
    {
        _serverActivities = _serverActivities?.ToList();
    }
}

/// <summary>
/// Same pattern, for user action log extensions of the first interface.
/// </summary>
[ImportPartDefinitionType]
internal class ServerUserLogExtensionImporter : IPartDefinitionImporterMany<IUserActionLogExtension>,
                                       IPartImportsSatisfiedNotification, IServerImportConstraint<IUserActionLogExtension>
{
    [ImportMany(typeof(IUserActionLogExtension))]
    private IEnumerable<IUserActionLogExtension> _extensions;

    public IEnumerable<IUserActionLogExtension> GetImport() => _extensions;

    public void OnImportsSatisfied()
    {
        _extensions = _extensions?.ToList();
    }
}

/// <summary>
/// Same pattern, for the second user action log extension interface, kept in a separate importer
/// because it is a separate contract.
/// </summary>
[ImportPartDefinitionType]
internal class ServerUserLogExtensionImporter2 : IPartDefinitionImporterMany<IUserActionLogExtension2>,
    IPartImportsSatisfiedNotification, IServerImportConstraint<IUserActionLogExtension2>
{
    [ImportMany(typeof(IUserActionLogExtension2))]
    private IEnumerable<IUserActionLogExtension2> _extensions;

    public IEnumerable<IUserActionLogExtension2> GetImport() => _extensions;

    public void OnImportsSatisfied()
    {
        _extensions = _extensions?.ToList();
    }
}

/// <summary>
/// Same pattern, for user action appenders.
/// </summary>
[ImportPartDefinitionType]
internal class ServerUserLogAppenderImporter : IPartDefinitionImporterMany<IUserActionAppender>,
                                               IPartImportsSatisfiedNotification, IServerImportConstraint<IUserActionAppender>
{
    [ImportMany(typeof(IUserActionAppender))]
    private IEnumerable<IUserActionAppender> _extensions;

    public IEnumerable<IUserActionAppender> GetImport() => _extensions;

    public void OnImportsSatisfied()
    {
        _extensions = _extensions?.ToList();
    }
}

/// <summary>
/// Same pattern, for metrics APIs.
/// </summary>
[ImportPartDefinitionType]
internal class MetricsApiImporter : IPartDefinitionImporterMany<IMetricsApi>,
    IPartImportsSatisfiedNotification, IServerImportConstraint<IMetricsApi>
{
    [ImportMany(typeof(IMetricsApi))]
    private IEnumerable<IMetricsApi> _metricsApis;

    public IEnumerable<IMetricsApi> GetImport() => _metricsApis;

    public void OnImportsSatisfied()
    {
        _metricsApis = _metricsApis?.ToList();
    }
}

/// <summary>
/// Same pattern, for post-commit listeners.
/// </summary>
[ImportPartDefinitionType]
internal class PostCommitListenerImporter : IPartDefinitionImporterMany<IPostCommitListener>,
    IPartImportsSatisfiedNotification, IServerImportConstraint<IPostCommitListener>
{
    [ImportMany(typeof(IPostCommitListener))]
    private IEnumerable<IPostCommitListener> _postCommitListeners;

    public IEnumerable<IPostCommitListener> GetImport() => _postCommitListeners;

    public void OnImportsSatisfied()
    {
        _postCommitListeners = _postCommitListeners?.ToList();
    }
}

/// <summary>
/// Same pattern, for server API factories; the field holds every export despite its singular name.
/// </summary>
[ImportPartDefinitionType]
internal class ServerApiFactoryImporter : IPartDefinitionImporterMany<IServerApiFactory>,
                                       IPartImportsSatisfiedNotification, IServerImportConstraint<IServerApiFactory>
{
    [ImportMany(typeof(IServerApiFactory))]
    private IEnumerable<IServerApiFactory> _serverApiFactory;

    public IEnumerable<IServerApiFactory> GetImport() => _serverApiFactory;

    public void OnImportsSatisfied()
    {
        _serverApiFactory = _serverApiFactory?.ToList();
    }
}
