/*
 * Implements commands on photo 360 annotations: deleting, attaching a panorama file, updating the
 * annotation XML and showing the object card. Delete, attach and update first check through
 * CanModify that the current person has full edit access, and return without changes otherwise.
 * All changes go through the shared modifier and are committed by Apply; delete and file attach
 * then notify the adorner listener. AddFileToAnnotation reads the chosen file into memory once,
 * extracts the compass value and the capture date, then stages the azimuth, a file snapshot and an
 * optional completed state and commits them together.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Welletec.Pilot.Camera360.ObjectCardDialog;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using Welletec.Pilot.SDK.ObjectCard;
using log4net;

namespace Welletec.Pilot.Camera360
{
    internal class Photo360Commands : ICamera360PointCommands
    {
        private readonly IObjectsRepository _repository;
        private readonly IAdornerListener _adornerListener;
        private readonly IPanoramaOpener _panoramaOpener;
        private readonly IObjectModifier _modifier;
        private readonly IObjectCardControlProvider _objectCardControlProvider;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Photo360Commands));

        public Photo360Commands(IObjectsRepository repository, IObjectCardControlProvider objectCardControlProvider, IAdornerListener adornerListener, IPanoramaOpener panoramaOpener, IObjectModifier modifier)
        {
            _repository = repository;
            _objectCardControlProvider = objectCardControlProvider;
            _adornerListener = adornerListener;
            _panoramaOpener = panoramaOpener;
            _modifier = modifier;
        }

        public void DeleteAnnotation(Guid annotationId)
        {
            if (!CanModify(annotationId))
            {
                return;
            }

            _modifier.DeleteById(annotationId);
            _modifier.Apply();
            _adornerListener.OnDeleted();
        }

        public void AddFileToAnnotation(Guid annotationId)
        {
            if (!CanModify(annotationId))
            {
                return;
            }

            // The user picks a file; an empty path or a file that no longer exists ends the
            // command without changes.
            var fileName = _panoramaOpener.OpenPanorama();
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return;
            }

            byte[] bytesFile = null;
            DateTime accessTime, writeTime;
            accessTime = writeTime = default(DateTime);
            double compassValue = 0;
            DateTime created = default(DateTime);
            try
            {
                accessTime = File.GetLastAccessTime(fileName);
                writeTime = File.GetLastWriteTime(fileName);
                bytesFile = File.ReadAllBytes(fileName);
                using (var stream = new MemoryStream(bytesFile))
                {
                    compassValue = Photo360Creator.ExtractCompass(stream);
                    created = Photo360Creator.ExtractDate(stream);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to read photo " + fileName, ex);
                bytesFile = null;
            }

            if (bytesFile != null)
            {
                // The completed state is found by name; when none exists it becomes Guid.Empty and
                // photo360_state is left unchanged.
                var completedState = _repository.GetUserStates().FirstOrDefault(x => x.Name == "captureCompleted")?.Id ?? Guid.Empty;
                _modifier.EditById(annotationId).SaveHistoryItem().SetAttribute("azimuth", compassValue);
                // A new stream over the same bytes is needed because the extraction stream was
                // disposed by the using block.
                var stream = new MemoryStream(bytesFile);
                _modifier.EditById(annotationId).CreateFileSnapshot("Update photo 360").AddFile(Path.GetFileName(fileName), stream, created, accessTime, writeTime);
                if (!completedState.IsEmpty())
                {
                    _modifier.EditById(annotationId).SaveHistoryItem().SetAttribute("photo360_state", completedState);
                }
                // A single Apply commits the azimuth, the snapshot and the state change together.
                _modifier.Apply();
                _adornerListener.OnSelected(annotationId);
            }
        }

        public void UpdateAnnotation(XpsAnnotation annotation)
        {
            if (!CanModify(annotation.AnnotationId))
            {
                return;
            }

            _modifier.EditById(annotation.AnnotationId).SetAttribute("annotation", XpsAnnotationSerializers.Serialize(annotation));
            _modifier.Apply();
        }

        public bool ShowObjectCard(Guid annotationId)
        {
            // The dialog opens read-only when the current person lacks edit access, and it is
            // owned by the application's main window.
            var dialog = new ObjectCardDialogView
            {
                DataContext = new ObjectCardDialogViewModel(_repository, _objectCardControlProvider, _modifier, annotationId, !CanModify(annotationId)),
                Owner = Application.Current.MainWindow,
                Title = _repository.GetType("doc_photo360").Title
            };

            // A null dialog result, such as a window closed without a choice, is reported as
            // false.
            return dialog.ShowDialog().GetValueOrDefault();
        }

        private bool CanModify(Guid id)
        {
            var person = _repository.GetCurrentPerson();
            var access = _repository.GetCurrentAccess(id, person.Id);
            // HasFlag with the combined Edit flag is true only when the access holds all three of
            // EditAttributes, EditFiles and Delete.
            return access.HasFlag(AccessLevel.Edit);
        }
    }
}
