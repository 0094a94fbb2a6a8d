using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.PluginLoader.ClientHost.TabsExtension;
using Welletec.Pilot.PluginObjects.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Automation;
using Welletec.Pilot.SDK.Data;
using Welletec.Pilot.SDK.Tabs;
using DRelation = Welletec.Pilot.DataClasses.DRelation;
using IChatMessage = Welletec.Pilot.SDK.Data.IChatMessage;
using INotification = Welletec.Pilot.SDK.INotification;
using LicenseInfo = Welletec.Pilot.SDK.PluginLicenseInfo;
using PluginRelation = Welletec.Pilot.PluginObjects.CrossDomainObjects.PluginRelation;
using State = Welletec.Pilot.DataClasses.State;
using TypeKind = Welletec.Pilot.DataClasses.TypeKind;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
  /// <summary>
  /// Holds only static members and extension methods, so calls such as person.Create() read as
  /// calls on the core record itself.
  /// </summary>
  public static class DataObjects
  {
    /// <summary>
    /// Copies an attribute definition field for field. The attribute's Obligatory flag feeds both
    /// IsObligatory and Obligatory, and ShowInTree is exposed as ShowInObjectsExplorer.
    /// </summary>
    public static PluginDataAttribute Create(INAttribute attribute)
    {
      // Type is matched by member name: ToString gives the core name and Enum.Parse looks it up in
      // AttributeType, so a name missing there makes Enum.Parse throw ArgumentException and no
      // attribute is returned.
      var data = new PluginDataAttribute
      {
        Name = attribute.Name,
        Title = attribute.Title,
        IsObligatory = attribute.Obligatory,
        DisplaySortOrder = attribute.DisplaySortOrder,
        ShowInObjectsExplorer = attribute.ShowInTree,
        JoinWithPrevious = attribute.JoinWithPrevious,
        GroupTitle = attribute.GroupTitle,
        IsService = attribute.IsService,
        Configuration2 = attribute.Configuration,
        DisplayHeight = attribute.DisplayHeight,
        Type = (AttributeType)Enum.Parse(typeof(AttributeType), attribute.Type.ToString()),
        IsUnique = attribute.IsUnique(),
        UniquenessType = attribute.UniquenessType,
        EditableForPositionsSource = attribute.EditableForPositionsSource,
        Obligatory = attribute.Obligatory
      };
      return data;
    }

    /// <summary>
    /// Copies a relation. Its Type crosses to ObjectRelationType by member name through Enum.Parse,
    /// so both enums need a member of the same name for every relation kind that occurs.
    /// </summary>
    public static PluginRelation Create(DRelation relation)
    {
      var result = new PluginRelation
      {
        Id = relation.Id,
        TargetId = relation.TargetId,
        Name = relation.Name,
        Type = (ObjectRelationType)Enum.Parse(typeof(ObjectRelationType), relation.Type.ToString()),
        VersionId = relation.VersionId,
        SourceRelationId = relation.SourceRelationId
      };
      return result;
    }

    /// <summary>
    /// Throws ArgumentNullException for a null file rather than returning null, unlike the person
    /// overload further down.
    /// </summary>
    public static PluginDataFile Create(INFile file)
    {
      if (file == null)
      {
        throw new ArgumentNullException("file");
      }

      // Md5 is turned into a string with ToOldMd5String, and Convert(IFile) turns it back with
      // ToMd5Struct. Each signature request goes through Create(INSignatureRequest), which throws
      // if an element is null.
      var data = new PluginDataFile
      {
        Id = file.Id,
        Size = file.Size,
        Md5 = file.Md5.ToOldMd5String(),
        Name = file.Name,
        Modified = file.Modified,
        Created = file.Created,
        Accessed = file.Accessed,
        CreatorId = file.CreatorId,
        StateId = file.StateId,
        SignatureRequests = new List<ISignatureRequest>(file.SignatureRequests.Select(Create)),
      };
      return data;
    }

    /// <summary>
    /// Builds a snapshot whose files are converted by Create(INFile) and wrapped read-only; throws
    /// for a null snapshot.
    /// </summary>
    public static PluginDataFileSnapshot Create(INFilesSnapshot fileSnapshot)
    {
      if (fileSnapshot == null)
      {
        throw new ArgumentNullException("fileSnapshot");
      }

      // SpecifyKind only relabels Created as UTC and leaves its ticks unchanged, so a value read
      // as 10:00 stays 10:00 and is then treated as 10:00 UTC.
      var data = new PluginDataFileSnapshot
      {

        Created = DateTime.SpecifyKind(fileSnapshot.Created, DateTimeKind.Utc),
        CreatorId = fileSnapshot.CreatorId,
        Reason = fileSnapshot.Reason,
        Files = new List<IFile>(fileSnapshot.Files.Select(Create)).AsReadOnly()
      };
      return data;
    }

    /// <summary>
    /// The four id lists are materialized with ToList before wrapping, so the result does not
    /// follow later changes to the source collections.
    /// </summary>
    public static PluginDataOrganisationUnit Create(this INOrganisationUnit organisationUnit)
    {
      // IsPosition and Kind both come from the same Kind value: IsPosition is true only for
      // OrgUnitKind.Position, while Kind keeps the enum's number. IsChief is taken from IsBoss.
      return new PluginDataOrganisationUnit
      {
        Id = organisationUnit.Id,
        IsDeleted = organisationUnit.IsDeleted,
        Title = organisationUnit.Title,
        Children = new ReadOnlyCollection<int>(organisationUnit.Children.ToList()),
        Person = organisationUnit.Person,
        VicePersons = new ReadOnlyCollection<int>(organisationUnit.VicePersons.ToList()),
        GroupPersons = new ReadOnlyCollection<int>(organisationUnit.GroupPersons.ToList()),
        PermanentVicePersons = new ReadOnlyCollection<int>(organisationUnit.PermanentVicePersons.ToList()),
        IsPosition = organisationUnit.Kind == DataClasses.OrgUnitKind.Position,
        Kind = (int)organisationUnit.Kind,
        IsChief = organisationUnit.IsBoss,
        IsCanceled = organisationUnit.IsCanceled
      };
    }

    /// <summary>
    /// Throws for a null request; Create(INFile) uses this overload as the element converter for
    /// every signature request of a file.
    /// </summary>
    public static PluginDataSignatureRequest Create(INSignatureRequest signatureRequest)
    {
      if (signatureRequest == null)
      {
        throw new ArgumentNullException("signatureRequest");
      }

      return new PluginDataSignatureRequest
      {
        Id = signatureRequest.Id,
        DatabaseId = signatureRequest.DatabaseId,
        PositionId = signatureRequest.PositionId,
        Role = signatureRequest.Role,
        Signs = signatureRequest.Signs,
        ObjectId = signatureRequest.ObjectId,
        RequestedSigner = signatureRequest.RequestedSigner,
        IsAdditional = signatureRequest.IsAdditional,
        PublicKeyOid = signatureRequest.PublicKeyOid,
        LastSignCadesType = signatureRequest.LastSignCadesType,
        IsAdvancementRequired = signatureRequest.IsAdvancementRequired
      };
    }

    /// <summary>
    /// Unlike most overloads here, a null person yields null instead of an exception, so
    /// Create(INObject, IModifierBackend) gets a null Creator or ModifiedBy when the looked-up
    /// person is null.
    /// </summary>
    public static PluginDataPerson Create(this INPerson person)
    {
      if (person == null) return null;

      var positions = new List<IPosition>();
      // Each position gets its index as Order: for Positions [15, 42] the list becomes (Position
      // 15, Order 0) and (Position 42, Order 1).
      for (int i = 0; i < person.Positions.Count; i++)
      {
        positions.Add(Create(person.Positions.ElementAt(i), i));
      }

      // MainPosition is the first element of that list, the order-0 entry, or null when the person
      // has no positions. ActualName is computed by calling ActualName() rather than read from a
      // stored field.
      var data = new PluginDataPerson
      {
        Id = person.Id,
        Login = person.Login,
        DisplayName = person.DisplayName,
        FullName = person.FullName,
        Positions = new ReadOnlyCollection<IPosition>(positions),
        Groups = new ReadOnlyCollection<int>(person.Groups.ToList()),
        AllOrgUnits = new ReadOnlyCollection<int>(person.AllOrgUnits.ToList()),
        MainPosition = positions.FirstOrDefault(),
        Comment = person.Comment,
        ServiceInfo = person.ServiceInfo,
        Email = person.Email,
        Phone = person.Phone,
        Sid = person.Sid,
        IsDeleted = person.IsDeleted,
        IsAdmin = person.IsAdmin,
        ActualName = person.ActualName(),
        IsInactive = person.IsInactive,
        CreatedUtc = person.CreatedUtc,
        TimeZone = person.TimeZone
      };

      return data;
    }

    /// <summary>
    /// Pairs a position id with its place in the person's list; the entry with order 0 is the one
    /// used as MainPosition.
    /// </summary>
    public static PluginDataPosition Create(int position, int order)
    {
      var data = new PluginDataPosition
      {
        Order = order,
        Position = position,
      };

      return data;
    }

    /// <summary>
    /// Throws for a null type, which also makes Create(INObject, IModifierBackend) throw when the
    /// backend returns no type for the object's TypeId.
    /// </summary>
    public static PluginDataType Create(this INType type)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      var data = new PluginDataType
      {
        Id = type.Id,
        Name = type.Name,
        Title = type.Title,
        Sort = type.Sort,
        HasFiles = type.HasFiles,
        Children = new ReadOnlyCollection<int>(type.Children.ToList()),
      };

      // Attributes and DisplayAttributes are converted separately, so an attribute present in both
      // lists yields two distinct PluginDataAttribute instances with equal values.
      List<IAttribute> attr = new List<IAttribute>(type.Attributes.Select(Create));
      data.Attributes = new ReadOnlyCollection<IAttribute>(attr);

      List<IAttribute> displayAttr = new List<IAttribute>(type.DisplayAttributes().Select(Create));
      data.DisplayAttributes = new ReadOnlyCollection<IAttribute>(displayAttr);

      data.SvgIcon = type.Icon;
      data.IsMountable = type.IsMountable;
      // Kind is narrowed by SetKind, which folds every kind except User into System.
      data.Kind = SetKind(type.Kind);
      data.IsDeleted = type.IsDeleted;
      data.IsService = type.IsService;
      data.IsProject = type.IsProject;
      data.IsVisibleOnStorage = type.IsVisibleOnStorage;
      data.Configuration = type.Configuration;
      data.StateMachineId = type.StateMachineId;
      return data;
    }

    /// <summary>
    /// The embedded object is converted with the same backend, so its type and persons are resolved
    /// through backend lookups; a null Object makes that call throw ArgumentNullException.
    /// </summary>
    public static PluginHistoryItem Create(INHistoryItem historyItem, IModifierBackend backend)
    {
      var data = new PluginHistoryItem
      {
        Created = historyItem.Created,
        CreatorId = historyItem.CreatorId,
        Id = historyItem.Id,
        ObjectId = historyItem.ObjectId,
        Reason = historyItem.Reason,
        Object = Create(historyItem.Object, backend),
      };

      return data;
    }

    /// <summary>
    /// Both sides name the same enum through the alias, so System and User return themselves.
    /// </summary>
    private static TypeKind SetKind(Welletec.Pilot.DataClasses.TypeKind coreKind)
    {
      switch (coreKind)
      {
        case Welletec.Pilot.DataClasses.TypeKind.System:
          return TypeKind.System;
        case Welletec.Pilot.DataClasses.TypeKind.User:
          return TypeKind.User;
        // Any kind other than System or User is reported as System.
        default:
          return TypeKind.System;
      }
    }

    /// <summary>
    /// Color goes through Convert(UserStateColors), which turns any colour outside its eight named
    /// cases into None instead of throwing.
    /// </summary>
    public static IUserState Create(this INUserState userState)
    {
      var data = new PluginUserState
      {
        Id = userState.Id,
        Name = userState.Name,
        Title = userState.Title,
        Icon = userState.Icon,
        Color = Convert(userState.Color),
        IsDeleted = userState.IsDeleted
      };

      return data;
    }
    /// <summary>
    /// Copies a state machine; StateTransitions keeps the source keys, and a null transition list
    /// stays null through the ?. operator.
    /// </summary>
    public static IUserStateMachine Create(this INUserStateMachine userState)
    {
      // Each list is projected with a deferred Select, so transitions are converted only when
      // enumerated and every enumeration builds new PluginTransition objects.
      return new PluginUserStateMachine()
      {
        Id = userState.Id,
        Title = userState.Title,
        StateTransitions = userState.StateTransitions.ToDictionary(x => x.Key, x => x.Value?.Select(t=>Convert(t)))
      };
    }

    /// <summary>
    /// Converts one core transition to the plugin form; Convert(ITransition) further down rebuilds
    /// an MTransition from the same three fields.
    /// </summary>
    public static ITransition Convert(INTransition transition)
    {
      return new PluginTransition
      {
        StateTo = transition.StateTo,
        DisplayName = transition.DisplayName,
        AvailableForPositionsSource = transition.AvailableForPositionsSource,
      };
    }

    /// <summary>
    /// Builds a core message from a plugin chat message. ClientDateUtc becomes LocalDate and no
    /// server date is set here, while Create(INMessage) copies both dates the other way.
    /// </summary>
    public static DataClasses.INMessage Convert(this IChatMessage message)
    {
      return new DataClasses.DMessage
      {
        ChatId = message.ChatId,
        CreatorId = message.CreatorId,
        Data = message.Data,
        Id = message.Id,
        LocalDate = message.ClientDateUtc,
        RelatedMessageId = message.RelatedMessageId,
        Type = Convert(message.Type),
      };
    }

    /// <summary>
    /// Passes each of the ten listed message types through unchanged and throws
    /// ArgumentOutOfRangeException, named after the enum type, for any other value; ToMessageType
    /// maps the same ten but throws NotSupportedException instead.
    /// </summary>
    private static DataClasses.MessageType Convert(DataClasses.MessageType accessRecord)
    {
      switch (accessRecord)
      {
        case DataClasses.MessageType.Mail:
          return DataClasses.MessageType.Mail;
        case DataClasses.MessageType.MailFolder:
          return DataClasses.MessageType.MailFolder;
        case DataClasses.MessageType.Tasks:
          return DataClasses.MessageType.Tasks;
        case DataClasses.MessageType.TextMessage:
          return DataClasses.MessageType.TextMessage;
        case DataClasses.MessageType.ChatFolder:
          return DataClasses.MessageType.ChatFolder;
        case DataClasses.MessageType.AccountCreate:
          return DataClasses.MessageType.AccountCreate;
        case DataClasses.MessageType.AccountUpdate:
          return DataClasses.MessageType.AccountUpdate;
        case DataClasses.MessageType.FileLock:
          return DataClasses.MessageType.FileLock;
        case DataClasses.MessageType.File:
          return DataClasses.MessageType.File;
        case DataClasses.MessageType.AccessRecordsClear:
          return DataClasses.MessageType.AccessRecordsClear;
      }
      throw new ArgumentOutOfRangeException(typeof(DataClasses.MessageType).FullName);
    }

    /// <summary>
    /// Plugin-to-core counterpart of Convert(INTransition), producing an MTransition from the same
    /// three fields.
    /// </summary>
    public static INTransition Convert(ITransition transition)
    {
      return new MTransition
      {
        StateTo = transition.StateTo,
        DisplayName = transition.DisplayName,
        AvailableForPositionsSource = transition.AvailableForPositionsSource,
      };
    }

    /// <summary>
    /// Maps colour case by case; a value outside the switch reaches the final return and becomes
    /// None.
    /// </summary>
    private static UserStateColorNames Convert(UserStateColors color)
    {
      switch (color)
      {
        case UserStateColors.None:
          return UserStateColorNames.None;
        case UserStateColors.Red:
          return UserStateColorNames.Red;
        case UserStateColors.Green:
          return UserStateColorNames.Green;
        case UserStateColors.Blue:
          return UserStateColorNames.Blue;
        case UserStateColors.Yellow:
          return UserStateColorNames.Yellow;
        case UserStateColors.Violet:
          return UserStateColorNames.Violet;
        case UserStateColors.Orange:
          return UserStateColorNames.Orange;
        case UserStateColors.Gray:
          return UserStateColorNames.Gray;
      }
      return UserStateColorNames.None;
    }

    /// <summary>
    /// Copies state, date, person and position from the state record; unlike the lock conversion
    /// below, it keeps every field whatever the state.
    /// </summary>
    private static IStateInfo CreateStateInfo(INStateInfo stateInfo)
    {
      var data = new PluginStateInfo
      {
        State = stateInfo.State,
        Date = stateInfo.Date,
        PersonId = stateInfo.PersonId,
        PositionId = stateInfo.PositionId
      };

      return data;
    }

    /// <summary>
    /// Lock info carries date and person only when GetLockState reports a lock; otherwise the
    /// result has State None with default Date and PersonId.
    /// </summary>
    private static ILockInfo Create(INStateInfo lockInfo)
    {
      if (lockInfo.GetLockState() != DataClasses.LockState.None)
      {
        var data = new PluginLockInfo
        {
          State = lockInfo.GetLockState(),
          Date = lockInfo.Date,
          PersonId = lockInfo.PersonId
        };

        return data;
      }

      return new PluginLockInfo
      {
        State = DataClasses.LockState.None,
      };
     }

    /// <summary>
    /// A null object still yields a wrapper holding an empty PluginDataObject and the path, with
    /// IsDirectory false and a default State.
    /// </summary>
    public static PluginStorageDataObject Create(IObject obj, ProjectFileState state, string path)
    {
      // For a real object, IsDirectory is true for the type named Project_folder or any mountable
      // type, and ProjectFileState is cast numerically to StorageObjectState, so the two enums are
      // matched by number and not by name.
      return obj == null
        ? new PluginStorageDataObject { DataObject = new PluginDataObject(), Path = path }
        : new PluginStorageDataObject
        {
          DataObject = Create(obj),
          IsDirectory = obj.Type.Name == "Project_folder" || obj.Type.IsMountable,
          Path = path,
          State = (StorageObjectState)state
        };
    }
    /// <summary>
    /// Copies a notification and throws for a null one; UserId comes from InitiatedByPersonId, and
    /// ChangeKind is computed by GetNotificationKind rather than read from a field.
    /// </summary>
    public static INotification Create(INNotification notification)
    {
      if(notification == null)
        throw new ArgumentNullException(nameof(notification));
      var data = new PluginNotification
      {
        DateTime = notification.DateTime,
        ObjectId = notification.ObjectId,
        ChangesetId = notification.ChangesetId,
        Title = notification.Title,
        TypeId = notification.TypeId,
        UserId = notification.InitiatedByPersonId,
        ChangeKind = notification.GetNotificationKind(),
        NotificationName = notification.NotificationName,
        Message = notification.Message
      };

      return data;
    }

    /// <summary>
    /// Copies a report entry; SourceTypesNames goes into a new HashSet, so repeated names collapse
    /// to one entry.
    /// </summary>
    public static PluginDataReportItem Create(this Welletec.Pilot.DataClasses.ReportsObserving.ReportObservingItem report)
    {
      var data = new PluginDataReportItem
      {
        Id = report.Id,
        Name = report.Name,
        Type = Create(report.Type),
        SourceTypesNames = new HashSet<string>(report.SourceTypesNames)
      };

      return data;
    }

    /// <summary>
    /// Whether the access counts as inherited is decided by IsInherited relative to objId, the id
    /// of the object being converted; RecordOwner comes from RecordOwnerPosition.
    /// </summary>
    public static PluginDataAccessRecord Create(AccessRecord record, Guid objId)
    {
      var data = new PluginDataAccessRecord
      {
        OrgUnitId = record.OrgUnitId,
        InheritanceSource = record.InheritanceSource,
        RecordOwner = record.RecordOwnerPosition,
        Access = Create(record.Access, record.IsInherited(objId)),
      };

      return data;
    }

    /// <summary>
    /// IsInheritable is true for every Inheritance value other than None. The enum fields pass
    /// through byte-cast helpers that return the input unchanged for values 0 to 255.
    /// </summary>
    public static PluginDataAccess Create(Access access, bool isInherited)
    {
      var data = new PluginDataAccess
      {
        AccessLevel = GetAccessLevel(access.AccessLevel),
        IsInheritable = access.Inheritance != DataClasses.AccessInheritance.None,
        Inheritance = GetAccessInheritance(access.Inheritance),
        Type = GetAccessType(access.Type),
        ValidThrough = access.ValidThrough,
        IsInherited = isInherited,
        TypeIds = access.TypeIds,
      };
      return data;
    }

    /// <summary>
    /// Converts a core object, resolving its type and persons through the backend; throws for a
    /// null object, and Create(INType) throws as well if the backend yields no type.
    /// </summary>
    public static PluginDataObject Create(INObject @object, IModifierBackend backend)
    {
      if (@object == null)
      {
        throw new ArgumentNullException("object");
      }
      // The type is fetched once and used both for Type and for the GetTitle call that builds
      // DisplayName.
      var type = backend.GetType(@object.TypeId);
      var creator = backend.GetPerson(@object.CreatorId);
      // ModifiedDate becomes null when it equals default(DateTime), and Attributes unwrap each
      // value's inner Value. TypesByChildren uses ToDictionary, so two children with the same
      // ObjectId throw ArgumentException. RelatedSourceFiles keeps the targets of SourceFiles
      // relations only. Access2 keeps every record, while Access keeps one per org unit. State is
      // always Loaded here, and SecretInfo is filled, which the IObject overload does not set.
      var data = new PluginDataObject
      {
        Id = @object.Id,
        ParentId = @object.ParentId,
        Created = @object.Created,
        LastChange = @object.LastChange,
        Type = Create(type),
        Creator = Create(creator),
        ModifiedBy = Create(backend.GetPerson(@object.ModifiedBy)),
        ModifiedDate = @object.ModifiedDate == default(DateTime) ? null : @object.ModifiedDate,
        Attributes = @object.Attributes.ToDictionary(x => x.Key, x => x.Value.Value),
        Children = new ReadOnlyCollection<Guid>(@object.Children.Select(x => x.ObjectId).ToList()),
        Relations = new ReadOnlyCollection<IRelation>(new List<IRelation>(@object.Relations.Select(Create))),
        TypesByChildren = new Dictionary<Guid, int>(@object.Children.ToDictionary(x => x.ObjectId, x => x.TypeId)),
        RelatedSourceFiles = new ReadOnlyCollection<Guid>(@object.Relations.Where(x => x.Type == RelationType.SourceFiles).Select(x => x.TargetId).ToList()),
        Files = new ReadOnlyCollection<IFile>(new List<IFile>(@object.ActualFileSnapshot.Files.Select(Create))),
        Access2 = new ReadOnlyCollection<IAccessRecord>(new List<IAccessRecord>(@object.Access.Select(r=>Create(r, @object.Id)))),
        Access = GetOldAccess(@object.Access, @object.Id),
        IsSecret = @object.SecretInfo.IsSecret,
        IsDeleted = @object.IsDeleted(),
        IsInRecycleBin = @object.IsInRecycleBin(),
        ActualFileSnapshot = Create(@object.ActualFileSnapshot),
        PreviousFileSnapshots = new ReadOnlyCollection<IFilesSnapshot>(new List<IFilesSnapshot>(@object.PreviousFileSnapshots.Select(Create))),
        Subscribers = new ReadOnlyCollection<int>(@object.Subscribers.ToList()),
        LockInfo = Create(@object.StateInfo),
        ObjectStateInfo = CreateStateInfo(@object.StateInfo),
        SecretInfo = Create(@object.SecretInfo),
        Context = new ReadOnlyCollection<Guid>(@object.Context.ToList()),
        HistoryItems = new ReadOnlyCollection<Guid>(@object.HistoryItems.ToList()),
        DisplayName = @object.GetTitle(type),
        State = DataState.Loaded,
      };

      return data;
    }

    /// <summary>
    /// Copies a child reference: the child object's id and its type id.
    /// </summary>
    public static IChild Create(DChild child)
    {
      var data = new PluginChild
      {
        ObjectId = child.ObjectId,
        TypeId = child.TypeId,
      };

      return data;
    }

    /// <summary>
    /// Copies secrecy data; Create(INObject, IModifierBackend) uses it for SecretInfo.
    /// </summary>
    public static PluginSecretInfo Create(SecretInfo secretInfo)
    {
      return new PluginSecretInfo
      {
        IsSecret = secretInfo.IsSecret,
        SecretChangedBy = secretInfo.SecretChangedBy,
        SecretChangedTimestamp = secretInfo.SecretChangedTimestamp,
        SecretParentId = secretInfo.SecretParentId
      };
    }

    /// <summary>
    /// Converts a client-side object that already carries its resolved Type, Creator and
    /// ModifiedBy, so no backend is needed; a null object yields null.
    /// </summary>
    public static PluginDataObject Create(this IObject obj)
    {
      if (obj == null)
        return null;

      // Attributes include inherited ones via GetAttributesWithInherited, and ParentId is
      // Guid.Empty when Parent is null. State goes through GetDataState, which throws for an
      // unlisted data state. The three task and message attachment lists each keep the target ids
      // of one relation type. Context and HistoryItems are read from obj.Source.
      return new PluginDataObject
      {
        Id = obj.Id,
        Created = obj.Created,
        LastChange = obj.LastChange,
        Attributes = obj.GetAttributesWithInherited(x => x.Value),
        DisplayName = obj.Title,
        Type = Create(obj.Type),
        Creator = Create(obj.Creator),
        ModifiedBy = Create(obj.ModifiedBy),
        ModifiedDate = obj.ModifiedDate == default(DateTime) ? null : obj.ModifiedDate,
        Children = new ReadOnlyCollection<Guid>(obj.Children.Select(x => x.ObjectId).ToList()),
        Relations = new ReadOnlyCollection<IRelation>(new List<IRelation>(obj.Relations.Select(Create))),
        TypesByChildren = new Dictionary<Guid, int>(obj.Children.ToDictionary(x => x.ObjectId, x => x.TypeId)),
        RelatedSourceFiles = new ReadOnlyCollection<Guid>(obj.Relations.Where(x => x.Type == RelationType.SourceFiles).Select(x => x.TargetId).ToList()),
        RelatedTaskInitiatorAttachments = new ReadOnlyCollection<Guid>(obj.Relations.Where(x => x.Type == RelationType.TaskInitiatorAttachments).Select(x => x.TargetId).ToList()),
        RelatedTaskExecutorAttachments = new ReadOnlyCollection<Guid>(obj.Relations.Where(x => x.Type == RelationType.TaskExecutorAttachments).Select(x => x.TargetId).ToList()),
        RelatedTaskMessageAttachments = new ReadOnlyCollection<Guid>(obj.Relations.Where(x => x.Type == RelationType.MessageAttachments).Select(x => x.TargetId).ToList()),
        ParentId = obj.Parent?.Id ?? Guid.Empty,
        State = GetDataState(obj.DataState),
        SynchronizationState = GetSynchronizationState(obj.SynchronizationState),
        Files = new ReadOnlyCollection<IFile>(new List<IFile>(obj.ActualFileSnapshot.Files.Select(Create))),
        Access2 = new ReadOnlyCollection<IAccessRecord>(new List<IAccessRecord>(obj.Access.Select(r => Create(r, obj.Id)))),
        Access = GetOldAccess(obj.Access, obj.Id),
        IsSecret = obj.SecretInfo.IsSecret,
        IsDeleted = obj.IsDeleted,
        IsInRecycleBin = obj.IsInRecycleBin,
        ActualFileSnapshot = Create(obj.ActualFileSnapshot),
        PreviousFileSnapshots = new ReadOnlyCollection<IFilesSnapshot>(new List<IFilesSnapshot>(obj.PreviousFileSnapshots.Select(Create))),
        Subscribers = new ReadOnlyCollection<int>(obj.Subscribers.ToList()),
        LockInfo = Create(obj.StateInfo),
        ObjectStateInfo = CreateStateInfo(obj.StateInfo),
        Context = new ReadOnlyCollection<Guid>(obj.Source.Context.ToList()),
        HistoryItems = new ReadOnlyCollection<Guid>(obj.Source.HistoryItems.ToList()),
      };
    }

    /// <summary>
    /// Builds the older per-org-unit access map. A later record for the same OrgUnitId overwrites
    /// an earlier one, so a first and a second record for org unit 7 leave only the second in the
    /// map.
    /// </summary>
    private static IDictionary<int, IAccess> GetOldAccess(IEnumerable<AccessRecord> objAccess, Guid objId)
    {
      var result = new Dictionary<int, IAccess>();
      foreach (var record in objAccess)
      {
        result[record.OrgUnitId] = Create(record.Access, record.IsInherited(objId));
      }
      return result;
    }

    /// <summary>
    /// Builds a minimal task wrapper holding only Id and ParentId; SetTaskObject links the data
    /// object back to the task, so each refers to the other before the task is returned.
    /// </summary>
    [Obsolete]
    public static PluginTaskObject CreateNewTask(INObject @object)
    {
      if (@object == null)
      {
        throw new ArgumentNullException("object");
      }

      var data = new PluginDataObject
      {
        Id = @object.Id,
        ParentId = @object.ParentId,
      };

      var taskData = new PluginTaskObject(data)
      {
       Id = @object.Id,
       ParentId = @object.ParentId
      };

      data.SetTaskObject(taskData);

      return taskData;
    }

    /// <summary>
    /// ExpirationDate is DateTime.MinValue for a free license and ValidTo otherwise; the product id
    /// comes from the caller, not from the license data.
    /// </summary>
    public static ILicenseInfo CreateLicenseInfo(LicenseExternalData licenseDataEx, int productId)
    {
      return new LicenseInfo
      {
        ProductId = productId,
        IsExpired = licenseDataEx.IsExpired,
        IsCorrupted = licenseDataEx.IsCorrupted,
        ExpirationDate = licenseDataEx.IsFreeLicense ? DateTime.MinValue : licenseDataEx.ValidTo
      };
    }

    /// <summary>
    /// Maps the six listed workflow states to themselves and throws ArgumentOutOfRangeException for
    /// any other value.
    /// </summary>
    [Obsolete]
    private static State GetState(Welletec.Pilot.DataClasses.State wfState)
    {
      switch (wfState)
      {
        case DataClasses.State.Draft:
          return State.Draft;
        case DataClasses.State.InProgress:
          return State.InProgress;
        case DataClasses.State.Completed:
          return State.Completed;
        case DataClasses.State.None:
          return State.None;
        case DataClasses.State.Approved:
          return State.Approved;
        case DataClasses.State.Discarded:
          return State.Discarded;
      }

      throw new ArgumentOutOfRangeException(typeof(Welletec.Pilot.DataClasses.State).FullName);
    }

    /// <summary>
    /// Accepts only Loaded, Draft, JustDeleted and JustCreated. Any other state throws
    /// ArgumentOutOfRangeException with the enum type's name as parameter name, which aborts
    /// Create(IObject) for that object.
    /// </summary>
    private static DataState GetDataState(Welletec.Pilot.ProjectionsRepository.DataState coreState)
    {
      switch (coreState)
      {
        case Welletec.Pilot.ProjectionsRepository.DataState.Loaded:
          return DataState.Loaded;
        case Welletec.Pilot.ProjectionsRepository.DataState.Draft:
          return DataState.Draft;
        case Welletec.Pilot.ProjectionsRepository.DataState.JustDeleted:
          return DataState.JustDeleted;
        case Welletec.Pilot.ProjectionsRepository.DataState.JustCreated:
          return DataState.JustCreated;
        default:
          throw new ArgumentOutOfRangeException(coreState.GetType().Name);
      }
    }

    private static Welletec.Pilot.LocalStorage.SynchronizationState GetSynchronizationState(Welletec.Pilot.LocalStorage.SynchronizationState coreState)
    {
      // The SDK objects carry the client core's enum itself, so every state passes as it is.
      return coreState;
    }

    /// <summary>
    /// Casts through byte and back, which leaves any level from 0 to 255 unchanged.
    /// </summary>
    private static DataClasses.AccessLevel GetAccessLevel(DataClasses.AccessLevel level)
    {
      return (DataClasses.AccessLevel)(byte)level;
    }

    /// <summary>
    /// Same byte round trip as GetAccessLevel, for the inheritance enum.
    /// </summary>
    private static DataClasses.AccessInheritance GetAccessInheritance(DataClasses.AccessInheritance inheritance)
    {
      return (DataClasses.AccessInheritance)(byte)inheritance;
    }

    /// <summary>
    /// Same byte round trip as GetAccessLevel, for the access type enum.
    /// </summary>
    private static DataClasses.AccessType GetAccessType(DataClasses.AccessType type)
    {
      return (DataClasses.AccessType)(byte)type;
    }

    /// <summary>
    /// Builds a new printed-document info from an existing one; the same DocumentStream is
    /// assigned, and the printer settings are rebuilt by GetPrinterUserSettings.
    /// </summary>
    public static SDK.IPrintedDocumentInfo GetPrintedDocumentInfo(SDK.IPrintedDocumentInfo docInfo)
    {
      return new PluginPrintedDocumentInfo
      {
        DocumentId = docInfo.DocumentId,
        DocumentStream = docInfo.DocumentStream,
        PrinterSettings = GetPrinterUserSettings(docInfo.PrinterSettings),
      };
    }

    /// <summary>
    /// Copies each printer setting into a new PluginPrinterUserSettings, field for field.
    /// </summary>
    public static SDK.IPrinterUserSettings GetPrinterUserSettings(SDK.IPrinterUserSettings userSettings)
    {
      return new PluginPrinterUserSettings
      {
        NeedAutoRotateAndCenter = userSettings.NeedAutoRotateAndCenter,
        NeedAutoSelectPaperSource = userSettings.NeedAutoSelectPaperSource,
        NeedFitToPaper = userSettings.NeedFitToPaper,
        NeedPrintAsImage = userSettings.NeedPrintAsImage,
        NeedToPrintAnnotations = userSettings.NeedToPrintAnnotations,
        PagesPrintOrder = userSettings.PagesPrintOrder,
        PrintJobName = userSettings.PrintJobName,
        PrinterQueueName = userSettings.PrinterQueueName,
        PrinterServerName = userSettings.PrinterServerName,
        Scale = userSettings.Scale,
        XmlPrintTicket = userSettings.XmlPrintTicket,
      };
    }

    /// <summary>
    /// The ids are materialized with ToList when the result is created, so a lazy source sequence
    /// is read once, at that point.
    /// </summary>
    public static ISearchResult Create(IEnumerable<Guid> ids, long totalResults, ProjectionsRepository.SearchResultKind searchResultsKind)
    {
      return new PluginSearchResult
      {
        Result = ids.ToList(),
        Total = totalResults,
        Kind = GetSearchResultKind(searchResultsKind)
      };
    }

    /// <summary>
    /// AllResult and IconsOnlyResult return themselves; any kind outside the three listed cases
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    private static ProjectionsRepository.SearchResultKind GetSearchResultKind(ProjectionsRepository.SearchResultKind kind)
    {
      switch (kind)
      {
        case ProjectionsRepository.SearchResultKind.AllResult:
          return ProjectionsRepository.SearchResultKind.AllResult;
        case ProjectionsRepository.SearchResultKind.IconsOnlyResult:
          return ProjectionsRepository.SearchResultKind.IconsOnlyResult;
        case ProjectionsRepository.SearchResultKind.IdsOnly:
          return ProjectionsRepository.SearchResultKind.IconsOnlyResult;
        default:
          throw new ArgumentOutOfRangeException(nameof(kind));
      }
    }

    /// <summary>
    /// New is always converted, so a null New throws ArgumentNullException; Old is converted only
    /// when present and is null otherwise.
    /// </summary>
    public static SDK.Data.IChange Create(INChange change, IModifierBackend backend)
    {
      return new PluginChange
      {
        New = Create(change.New, backend),
        Old = change.Old != null ? Create(change.Old, backend) : null,
        HistoryItemId = change.HistoryItemId
      };
    }

    /// <summary>
    /// Changes is a deferred Select, so each change is converted with the backend every time the
    /// sequence is enumerated. InitiatingPerson goes through Create(INPerson), which gives null for
    /// a null person.
    /// </summary>
    public static SDK.Automation.IAutomationEventContext Create(Welletec.Pilot.AutomationScripts.IAutomationEventContext context, IModifierBackend backend)
    {
      return new PluginAutomationEventContext
      {
        Changes = context.Changes.Select(c => Create(c, backend)),
        EventDate = context.EventDate,
        InitiatingPerson = Create(context.InitiatingPerson),
        Source = Create(context.Source, backend)
      };
    }

    /// <summary>
    /// Rebuilds a core snapshot from the plugin form; Created is copied as it stands, without the
    /// UTC relabelling done by Create(INFilesSnapshot).
    /// </summary>
    public static DFilesSnapshot Convert(IFilesSnapshot snapshot)
    {
      DFilesSnapshot convertedSnapshot = new DFilesSnapshot
      {
        Created = snapshot.Created,
        CreatorId = snapshot.CreatorId,
        Reason = snapshot.Reason
      };

      // Each file is converted with Convert(IFile), and the snapshot stores that file's Dto.
      foreach (var snaphsotFile in snapshot.Files)
      {
        convertedSnapshot.Files.Add(Convert(snaphsotFile).Dto);
      }

      return convertedSnapshot;
    }

    /// <summary>
    /// Splits the plugin file into a DFileBody holding content data (id, size, Md5 and times) and a
    /// DFile holding name and creator.
    /// </summary>
    public static Welletec.Pilot.DataClasses.INFile Convert(IFile file)
    {
      var body = new DFileBody
      {
        Accessed = file.Accessed,
        Created = file.Created,
        Id = file.Id,
        Md5 = file.Md5.ToMd5Struct(),
        Modified = file.Modified,
        Size = file.Size,
      };
      var result = new DFile
      {
        Body = body,
        Name = file.Name,
        CreatorId = file.CreatorId
      };

      // Signature requests are rebuilt field by field, with their Signs added to the new request's
      // own list; PublicKeyOid, LastSignCadesType and IsAdvancementRequired are not set here.
      result.SignatureRequests.AddRange(file.SignatureRequests.Select(s =>
      {
        var signatureRequest = new DSignatureRequest()
        {
          Id = s.Id,
          DatabaseId = s.DatabaseId,
          IsAdditional = s.IsAdditional,
          ObjectId = s.ObjectId,
          PositionId = s.PositionId,
          RequestedSigner = s.RequestedSigner,
          Role = s.Role
        };
        signatureRequest.Signs.AddRange(s.Signs);

        return signatureRequest;
      }));

      return result;
    }

    /// <summary>
    /// Rebuilds a core MType: SvgIcon goes to Icon, attributes are converted with
    /// Convert(IAttribute), and child type ids are appended in order.
    /// </summary>
    public static INType Convert(IType documentType)
    {
      var type = new MType
      {
        Id = documentType.Id,
        HasFiles = documentType.HasFiles,
        Icon = documentType.SvgIcon,
        IsProject = documentType.IsProject,
        IsVisibleOnStorage = documentType.IsVisibleOnStorage,
        IsService = documentType.IsService,
        IsDeleted = documentType.IsDeleted,
        IsMountable = documentType.IsMountable,
        Name = documentType.Name,
        Sort = documentType.Sort,
        Title = documentType.Title,
        Kind = documentType.Kind,
        StateMachineId = documentType.StateMachineId
      };

      type.Attributes.AddRange(documentType.Attributes.Select(Convert));
      type.Children.AddRange(documentType.Children);

      return type;
    }

    /// <summary>
    /// Reverse of Create(INAttribute): Configuration2 goes back to Configuration and
    /// ShowInObjectsExplorer to ShowInTree, with Type matched by name into MAttrType through
    /// Enum.Parse.
    /// </summary>
    public static MAttribute Convert(IAttribute attribute)
    {
      return new MAttribute
      {
        Configuration = attribute.Configuration2,
        DisplayHeight = attribute.DisplayHeight,
        DisplaySortOrder = attribute.DisplaySortOrder,
        EditableForPositionsSource = attribute.EditableForPositionsSource,
        JoinWithPrevious = attribute.JoinWithPrevious,
        GroupTitle = attribute.GroupTitle,
        IsService = attribute.IsService,
        Name = attribute.Name,
        Obligatory = attribute.Obligatory,
        ShowInTree = attribute.ShowInObjectsExplorer,
        Title = attribute.Title,
        Type = (DataClasses.MAttrType)Enum.Parse(typeof(DataClasses.MAttrType), attribute.Type.ToString()),
        UniquenessType = attribute.UniquenessType
      };
    }

    /// <summary>
    /// FullNameOverride is set only when the full name differs from the display name: FullName
    /// "Long" with DisplayName "Short" keeps "Long", while equal names leave it null.
    /// </summary>
    public static DPerson Convert(IPerson person)
    {
      var converted = new DPerson
      {
        Id = person.Id,
        Login = person.Login,
        DisplayName = person.DisplayName,
        FullNameOverride = person.FullName != person.DisplayName ? person.FullName : null,
        Comment = person.Comment,
        ServiceInfo = person.ServiceInfo,
        Sid = person.Sid,
        IsDeleted = person.IsDeleted,
        IsAdmin = person.IsAdmin
      };

      // Only the position ids are kept, in enumeration order; their Order values are dropped.
      foreach (var personPosition in person.Positions)
      {
        converted.Positions.Add(personPosition.Position);
      }

      // UnionWith merges into the set already on the new person, so duplicate org unit ids
      // collapse.
      converted.AllOrgUnits.UnionWith(person.AllOrgUnits);
      return converted;
    }

    /// <summary>
    /// RelatedMessages are converted recursively with this same method, and each message gets its
    /// own new MessageSerializer. Type goes through ToMessageType, which throws
    /// NotSupportedException for unlisted types.
    /// </summary>
    public static SDK.Data.IChatMessage Create(this INMessage message)
    {
      return new PluginChatMessage(new MessageSerializer())
      {
        Id = message.Id,
        ServerDateUtc = message.ServerDate,
        ChatId = message.ChatId,
        Type = ToMessageType(message.Type),
        CreatorId = message.CreatorId,
        RelatedMessageId = message.RelatedMessageId,
        ClientDateUtc = message.LocalDate,
        RelatedMessages = new ReadOnlyCollection<SDK.Data.IChatMessage>(message.RelatedMessages.Select(x => Create(x)).ToList()),
        Data = message.Data
      };
    }

    /// <summary>
    /// Chat type passes through ToChatType, so any kind other than Personal, Group or System throws
    /// NotSupportedException.
    /// </summary>
    public static SDK.Data.IChat Create(this INChat chat)
    {
      return new PluginChat
      {
        Id = chat.Id,
        Type = ToChatType(chat.Type),
        CreationDateUtc = chat.CreationDateUtc,
        CreatorId = chat.CreatorId,
        Description = chat.Description,
        LastMessageId = chat.LastMessageId,
        Name = chat.Name,
      };
    }

    /// <summary>
    /// Chat and LastMessage use the chat and message overloads, and the relations list is built
    /// eagerly with ToList.
    /// </summary>
    public static IChatInfo Create(this INChatInfo chatInfo)
    {
      return new PluginChatInfo
      {
        Chat = Create(chatInfo.Chat),
        IsViewerOnly = chatInfo.IsViewerOnly,
        LastMessage = Create(chatInfo.LastMessage),
        Relations = chatInfo.Relations.Select(x => Convert(x)).ToList<IChatRelation>(),
        UnreadMessagesNumber = chatInfo.UnreadMessagesNumber
      };
    }

    /// <summary>
    /// Returns Personal, Group and System unchanged.
    /// </summary>
    private static DataClasses.ChatKind ToChatType(DataClasses.ChatKind chatType)
    {
      switch (chatType)
      {
        case DataClasses.ChatKind.Personal:
          return DataClasses.ChatKind.Personal;
        case DataClasses.ChatKind.Group:
          return DataClasses.ChatKind.Group;
        case DataClasses.ChatKind.System:
          return DataClasses.ChatKind.System;
      }

      throw new NotSupportedException("Chat type is not supported");
    }

    /// <summary>
    /// Covers the same ten message types as Convert(MessageType).
    /// </summary>
    private static DataClasses.MessageType ToMessageType(DataClasses.MessageType messageType)
    {
      switch (messageType)
      {
        case DataClasses.MessageType.Mail:
          return DataClasses.MessageType.Mail;
        case DataClasses.MessageType.Tasks:
          return DataClasses.MessageType.Tasks;
        case DataClasses.MessageType.TextMessage:
          return DataClasses.MessageType.TextMessage;
        case DataClasses.MessageType.ChatFolder:
          return DataClasses.MessageType.ChatFolder;
        case DataClasses.MessageType.AccountCreate:
          return DataClasses.MessageType.AccountCreate;
        case DataClasses.MessageType.MailFolder:
          return DataClasses.MessageType.MailFolder;
        case DataClasses.MessageType.AccountUpdate:
          return DataClasses.MessageType.AccountUpdate;
        case DataClasses.MessageType.File:
          return DataClasses.MessageType.File;
        case DataClasses.MessageType.FileLock:
          return DataClasses.MessageType.FileLock;
        case DataClasses.MessageType.AccessRecordsClear:
          return DataClasses.MessageType.AccessRecordsClear;
      }

      throw new NotSupportedException("Message type is not supported");
    }

    /// <summary>
    /// Copies chat membership flags and ids into a PluginChatMember.
    /// </summary>
    public static IChatMember Create(this INChatMember chatMember)
    {
      return new PluginChatMember
      {
        ChatId = chatMember.ChatId,
        IsNotifiable = chatMember.IsNotifiable,
        DateUpdatedUtc = chatMember.DateUpdatedUtc,
        IsAdmin = chatMember.IsAdmin,
        IsViewerOnly = chatMember.IsViewerOnly,
        IsDeleted = chatMember.IsDeleted,
        PersonId = chatMember.PersonId
      };
    }

    /// <summary>
    /// Both relation converters send Type through Convert(ChatRelationType), so only Attach and
    /// Forwarded relations convert in either direction.
    /// </summary>
    public static DChatRelation Convert(PluginChatRelation relation)
    {
      return new DChatRelation
      {
        IsDeleted = relation.IsDeleted,
        Type = Convert(relation.Type),
        MessageId = relation.MessageId,
        ObjectId = relation.ObjectId
      };
    }

    /// <summary>
    /// Maps a linked tab to a plugin tab, taking Id from TabId.
    /// </summary>
    public static ITab Convert(ILinkedTab tab)
    {
      return new PluginTab
      {
        Id = tab.TabId,
        Title = tab.Title,
      };
    }

    /// <summary>
    /// Inverse of the converter above, from core DChatRelation to the plugin form.
    /// </summary>
    public static PluginChatRelation Convert(DChatRelation relation)
    {
      return new PluginChatRelation
      {
        IsDeleted = relation.IsDeleted,
        Type = Convert(relation.Type),
        MessageId = relation.MessageId,
        ObjectId = relation.ObjectId
      };
    }

    private static DataClasses.ChatRelationType Convert(DataClasses.ChatRelationType relationType)
    {
      switch (relationType)
      {
        case DataClasses.ChatRelationType.Attach:
          return DataClasses.ChatRelationType.Attach;
        case DataClasses.ChatRelationType.Forwarded:
          return DataClasses.ChatRelationType.Forwarded;
      }
      // Only Attach and Forwarded are mapped; any other chat relation type throws.
      throw new NotSupportedException();
    }
  }
}
