using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The dialogs of IDialogService that take the view model context (038's central cycle); this
    /// part builds with the cycle.
    /// </summary>
    public partial interface IDialogService
    {
        void ShowBatchPrintDialog(List<Guid> selectedObjectsIds, IViewModelContext viewModelContext);
        void ShowCreateObjectDialog(INType objectType, Guid parentId, IReadOnlyDictionary<string, DValue> initAttributes, IReadOnlyDictionary<string, DRelation> initRelations,
            IViewModelContext viewModelContext, ISelectNode nodeSelector, bool showDocumentPreview, IObject template, string filename = null);
    }
}
