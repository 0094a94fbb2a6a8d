/*
 * Answers signing questions for one document object: whether the current person, or a given set of
 * positions, may sign a requested signature spot, who the requested signer is, and how a signer's
 * title should read. Signature requests are looked up in the object's cached file list, so
 * ActualizeSignaturesInObject must run before requests added on the server become visible. A
 * request tied to a task can be signed only if that task is neither unset, revoked nor in the none
 * state, unless the task type's configuration allows signing in the none state. Titles come either
 * from organisation-unit data through OrganisationUtils or from a formatter built on the
 * title-format setting read at construction, with SignatureTitleOrgUnitProvider supplying the
 * position text.
 */
using Welletec.Pilot.Client.Xps.Signature;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using OrganisationUtils = Welletec.Pilot.Core.OrganisationUtils;
using SystemSettingsKeys = Welletec.Pilot.Common.SystemSettingsKeys;

namespace Welletec.Pilot.Client.Signature
{
    internal class PilotSignatureProxy : ISignatureProxy
    {
        private readonly IDocumentObject _obj;
        private readonly IModifierBackend _backend;
        private readonly Asn1Helper _asn1Helper;
        private readonly IProjectionsRepository _repository;
        private readonly IFileStorage _fileStorage;
        /// <summary>
        /// Holds the title-format template passed to every SignatureTitleFormatter built in
        /// GetPersonTitle; it stays empty when the setting is absent.
        /// </summary>
        private string _xmlSettings = string.Empty;

        public PilotSignatureProxy(IDocumentObject obj, IModifierBackend backend, ISettingsProvider settingsProvider, IProjectionsRepository repository, IFileStorage fileStorage)
        {
            _obj = obj ?? throw new ArgumentNullException(nameof(obj));
            _backend = backend ?? throw new ArgumentNullException(nameof(backend));
            _asn1Helper = new Asn1Helper();
            // Unlike obj and backend, these two are stored without a check; they are used only by
            // GetNewObjectModifier.
            _repository = repository;
            _fileStorage = fileStorage;
            // Settings are read once, so later setting changes do not reach this instance.
            ParseSettings(settingsProvider);
        }

        private void ParseSettings(ISettingsProvider settingsProvider)
        {
            var titleFormat = settingsProvider.GetSettingValue(SystemSettingsKeys.DigitalSignatureTitleFeatureKey);
            if (titleFormat != null)
            {
                // When the setting exists, its value as reduced by FirstNotNull becomes the
                // template; otherwise the empty default remains.
                _xmlSettings = titleFormat.FirstNotNull();
            }
        }

        public bool CanSign(SignatureDisplayParams displayParam)
        {
            // A spot that is already signed is never offered for signing again, even to a holder
            // of the requested position.
            return CanSign(displayParam.SignId) && !displayParam.IsSigned;
        }

        public Guid? GetSignerId(Guid signId)
        {
            var signatureRequest = GetSignatureRequest(signId);
            // A spot id found in none of the object's files yields null rather than an error.
            if (signatureRequest == null)
                return null;

            var position = _backend.GetOrganisationUnit(signatureRequest.PositionId);
            // The result is built from the requested position's id and the database id, so it
            // identifies a position rather than a person.
            return SignatureUtils.Id2Guid(_backend.GetDatabaseId(), position.Id);
        }

        public int GetPersonOnPosition(int positionId)
        {
            var person = _backend.GetPersonOnPosition(positionId);

            // -1 stands for no person on the position.
            return person?.Id ?? -1;
        }

        public void ActualizeSignaturesInObject()
        {
            var actual = _backend.GetObject(_obj.Id);
            // Replaces the cached file list with the server's actual snapshot; GetSignatureRequest
            // reads _obj.Files, so it sees new or changed requests only after this call.
            _obj.Files = actual.ActualFileSnapshot.Files;
        }

        public string GetPersonTitleForDefinition(XpsSignatureDefinition signatureDefinition)
        {
            // Empty position and certificate name with isSigned false make the title come from the
            // main person currently on the requested position.
            return GetReadablePersonTitle(signatureDefinition, signatureDefinition.RequestedSigner, "", "", false);
        }

        public string GetPersonTitleForDefinition(DSignatureRequest signatureRequest)
        {
            return GetReadablePersonTitle(signatureRequest, signatureRequest.RequestedSigner, "", "", false);
        }

        public string GetPersonTitleForSignature(XpsSignatureDefinition definition, string subject, string certificateIssuer)
        {
            // A null definition gives a null id, and GetPersonTitle then formats with a provider
            // that reports an unknown organisation unit.
            return GetPersonTitle(definition?.SpotId, subject, certificateIssuer, true);
        }

        public string GetPersonTitleForSignature(DSignatureRequest signatureRequest, string subject, string certificateIssuer)
        {
            return GetPersonTitle(signatureRequest?.Id, subject, certificateIssuer, true);
        }

        public string GetReadablePersonTitle(XpsSignatureDefinition signatureDefinition, string signerName, string position, string simpleName, bool isSigned)
        {
            string simpleCertName = simpleName;
            if (!string.IsNullOrEmpty(simpleCertName))
            {
                // The comma separator lets the certificate name follow the title, e.g. a name "N"
                // becomes ", N".
                simpleCertName = ", " + simpleCertName;
            }

            // Without a spot id there is no request to look up, so only the passed name and
            // position are used.
            if (signatureDefinition == null || !signatureDefinition.SpotId.HasValue)
            {
                return OrganisationUtils.GetTitle(signerName, position) + simpleCertName;
            }

            return GetReadablePersonTitle(signatureDefinition.SpotId.Value, signerName, position, simpleCertName, isSigned);
        }

        public string GetReadablePersonTitle(DSignatureRequest signatureRequest, string signerName, string position, string simpleName, bool isSigned)
        {
            string simpleCertName = simpleName;
            if (!string.IsNullOrEmpty(simpleCertName))
            {
                simpleCertName = ", " + simpleCertName;
            }

            if (signatureRequest == null)
            {
                return OrganisationUtils.GetTitle(signerName, position) + simpleCertName;
            }

            return GetReadablePersonTitle(signatureRequest.Id, signerName, position, simpleCertName, isSigned);
        }

        public bool CanSign(Guid? signId)
        {
            if (!signId.HasValue)
                return false;

            var signatureRequest = GetSignatureRequest(signId.Value);
            if (signatureRequest == null)
                return false;

            // An empty ObjectId means the request is not tied to a task, so the task-state check
            // is skipped.
            if (signatureRequest.ObjectId != Guid.Empty && !IsRelatedTaskStarted(signatureRequest.ObjectId))
            {
                return false;
            }

            // The current person may sign only if one of their positions is the requested
            // position.
            return _backend.CurrentPerson().Positions.Contains(signatureRequest.PositionId);
        }

        /// <summary>
        /// Same checks as CanSign(Guid?), but against caller-given positions instead of the current
        /// person's; a null position list grants no right.
        /// </summary>
        public bool CanSign(Guid? spotId, IEnumerable<int> positionIds)
        {
            if (!spotId.HasValue)
                return false;

            if (positionIds == null)
                return false;

            var signatureRequest = GetSignatureRequest(spotId.Value);
            if (signatureRequest == null)
                return false;

            if (signatureRequest.ObjectId != Guid.Empty && !IsRelatedTaskStarted(signatureRequest.ObjectId))
            {
                return false;
            }

            return positionIds.Contains(signatureRequest.PositionId);
        }

        private string GetReadablePersonTitle(Guid signId, string signerName, string position, string simpleName, bool isSigned)
        {
            var signatureRequest = GetSignatureRequest(signId);
            if (signatureRequest == null)
            {
                // The request was not found, so the passed name is kept and the unknown-unit text
                // stands in for the position.
                return OrganisationUtils.GetTitle(signerName, Properties.Resources.UnknownOrganisationUnit) + simpleName;
            }
            var orgUnits = _backend.GetOrganisationUnits();
            var orgUnit = _backend.GetOrganisationUnit(signatureRequest.PositionId);
            // DOrganisationUnit.Null is handled the same as a missing unit.
            if (orgUnit != null && !orgUnit.Equals(DOrganisationUnit.Null))
            {
                // For a signed spot, the name comes from the signature itself rather than from
                // whoever holds the position now.
                if (isSigned)
                {
                    var person = new DPerson { DisplayName = signerName };
                    if (orgUnit.Kind == OrgUnitKind.Position)
                    {
                        return OrganisationUtils.GetTitle(orgUnit, person)+ simpleName;
                    }

                    // For a unit that is not a position, position text supplied by the caller
                    // takes precedence over the unit title.
                    if (!string.IsNullOrEmpty(position))
                    {
                        return OrganisationUtils.GetTitle(signerName, position);
                    }

                    return OrganisationUtils.GetTitle(person.DisplayName, orgUnit.Title) + simpleName;
                }
                // For an unsigned spot, the title shows the main person currently on the requested
                // position.
                var mainPerson = _backend.GetMainPersonOnPosition(orgUnit.Id);
                return OrganisationUtils.GetTitle(orgUnit, mainPerson);
            }
            else
            {
                return OrganisationUtils.GetTitle(signerName, Properties.Resources.UnknownOrganisationUnit);
            }
        }

        private string GetPersonTitle(Guid? signatureId, string subject, string certificateIssuer, bool isSigned)
        {
            var formatter = new SignatureTitleFormatter(_xmlSettings);
            // With no id there is no request, and the provider then answers with the unknown-unit
            // text.
            var request = signatureId.HasValue ? GetSignatureRequest(signatureId.Value) : null;
            var provider = new SignatureTitleOrgUnitProvider(_backend, request, isSigned);
            return formatter.GetCertificateTitle(subject, certificateIssuer, provider);
        }

        private INSignatureRequest GetSignatureRequest(Guid spotId)
        {
            // Searches the requests of every file in the cached list and returns the first whose
            // id matches, or null.
            return _obj.Files.SelectMany(f=>f.SignatureRequests).FirstOrDefault(x => x.Id == spotId);
        }

        private bool IsRelatedTaskStarted(Guid taskId)
        {
            var taskObject = _backend.GetObject(taskId);
            // A task without a "state" attribute counts as not started.
            if (taskObject.Attributes.TryGetValue("state", out DValue taskValue))
            {
                // A missing state value or the revoked state blocks signing.
                if ((taskValue.GuidValue == null) || (taskValue.GuidValue.Value == SystemStates.TASK_REVOKED_STATE_ID))
                {
                    return false;
                }

                // Any other state allows signing; the none state allows it only if the task type
                // opts in, e.g. state NONE with AllowSigningAtNoneState set to true returns true.
                if (taskValue.GuidValue.Value != SystemStates.NONE_STATE_ID || AllowSigningNotStarted(taskObject))
                {
                    return true;
                }
            }
            return false;
        }

        private bool AllowSigningNotStarted(INObject taskObject)
        {
            // Missing or unparseable type configuration gives null, and the method then returns
            // false.
            var configuration = _backend.GetType(taskObject.TypeId).Configuration.TryParseXml();
            // The element name is matched case-insensitively, and when it appears more than once
            // the last one wins.
            var configElement = configuration?.Elements().LastOrDefault(e => e.Name.LocalName.Equals("AllowSigningAtNoneState", StringComparison.InvariantCultureIgnoreCase));
            if (configElement != null)
            {
                // Text that is not a boolean leaves result false.
                bool.TryParse(configElement.Value, out bool result);
                return result;
            }
            return false;
        }

        public IAsn1Helper GetAsn1Helper()
        {
            return _asn1Helper;
        }

        public IObjectModifier GetNewObjectModifier()
        {
            // Each call builds a fresh modifier from the repository.
            return new PluginObjectModifier(_repository.NewModifier(), _fileStorage, _backend);
        }
    }

    /// <summary>
    /// Supplies position text to SignatureTitleFormatter for one signature request, following the
    /// same unit rules as the signed branch of GetReadablePersonTitle.
    /// </summary>
    internal class SignatureTitleOrgUnitProvider : ISignatureTitleOrgUnitProvider
    {
        private readonly IModifierBackend _backend;
        private readonly INSignatureRequest _signatureRequest;
        private readonly bool _isSigned;

        public SignatureTitleOrgUnitProvider(IModifierBackend backend, INSignatureRequest signatureRequest, bool isSigned)
        {
            _backend = backend;
            _signatureRequest = signatureRequest;
            _isSigned = isSigned;
        }

        public string GetPosition(string certificatePosition)
        {
            if (_signatureRequest == null)
                return Properties.Resources.UnknownOrganisationUnit;
		              
            var position = _backend.GetOrganisationUnit(_signatureRequest.PositionId);
            if (position != null && !position.Equals(DOrganisationUnit.Null))
            {
                // For a signed spot on a unit that is not a position, the certificate's position
                // text is preferred when given; otherwise, and for unsigned spots, the unit title
                // is used.
                if (_isSigned)
                {
                    if (position.Kind == OrgUnitKind.Position)
                        return position.Title;

                    if (!string.IsNullOrEmpty(certificatePosition))
                        return certificatePosition;
                }

                return position.Title;
            }
            else
            {
                return Properties.Resources.UnknownOrganisationUnit;
            }
        }
    }
}
