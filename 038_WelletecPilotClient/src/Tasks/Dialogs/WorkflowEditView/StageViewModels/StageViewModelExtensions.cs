/*
 * Maps a stage view model to a TaskKind by testing its runtime type.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels
{
    [Obsolete]
    static class StageViewModelExtensions
    {
        public static TaskKind GetStageKind(this StageViewModel vm)
        {
            return GetStageKind((object)vm);
        }

        /// <summary>
        /// Returns the same result as GetStageKind, because both delegate to the object overload.
        /// </summary>
        public static TaskKind GetSdkStageKind(this StageViewModel vm)
        {
            return GetStageKind((object)vm);
        }

        /// <summary>
        /// Cases are tested in order, so a type matching both patterns gets Agreement. A type
        /// pattern never matches null, so null and every other type fall to Performing.
        /// </summary>
        public static TaskKind GetStageKind(object vm)
        {
            switch (vm)
            {
                case AgreementStageViewModel _: return TaskKind.Agreement;
                case ReviewStageViewModel _: return TaskKind.Review;
                default: return TaskKind.Performing;
            }
        }

        /// <summary>
        /// Identity mapping that returns the kind unchanged.
        /// </summary>
        public static TaskKind ToClientTaskKind(this TaskKind kind)
        {
            return kind;
        }
    }
}
