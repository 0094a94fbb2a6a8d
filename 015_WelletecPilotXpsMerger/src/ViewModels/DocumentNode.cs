/*
 * Models one document as a tree node that holds a file description and a bookmark list. The full
 * constructor takes its title from the file name, while the id-only constructor leaves the file
 * unset and starts with an empty bookmark list.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender.Bookmarks;
using Welletec.Pilot.XpsRender.Merger;

namespace Welletec.Pilot.XpsMerger.ViewModels
{
    public class DocumentNode : NodeBase
    {
        private FileInfo _fileInfo;

        public DocumentNode(FileInfo fileInfo, Guid objectId, List<Bookmark> bookmarks)
            : base(objectId)
        {
            FileInfo = fileInfo;
            Children = new TreeNodesCollection<INodeViewModel>(this);
            Title = fileInfo.FileName;
            CanIncludeChildObjects = false;
            // The caller's list is stored by reference, so later changes to it show here.
            Bookmarks = bookmarks;
        }

        public DocumentNode(Guid objectId)
            : base(objectId)
        {
            Children = new TreeNodesCollection<INodeViewModel>(this);
            Bookmarks = new List<Bookmark>();
        }

        public List<Bookmark> Bookmarks { get; private set; }

        public FileInfo FileInfo
        {
            get { return _fileInfo; }
            set
            {
                _fileInfo = value;
                // The notification uses the property name as a literal string, so renaming the
                // property means updating this string too.
                NotifyOfPropertyChange("FileInfo");
            }
        }
    }
}
