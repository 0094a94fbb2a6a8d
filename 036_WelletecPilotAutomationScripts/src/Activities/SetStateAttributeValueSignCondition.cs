/*
 * Base for the signed and not-signed state-change variants. GetExecutorPositions reads integer
 * positions from the "executor" attribute. CheckAllSignaturesAsync decides whether the task's
 * related files all carry an executor's signature.
 */
using Welletec.Pilot.Automation;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public abstract class SetStateAttributeValueSignCondition : SetStateAttributeValue
    {
        /// <summary>
        /// Returns true only if at least one related file was examined and each examined displayed
        /// file has a signed request from an executor position whose ObjectId is the task or
        /// Guid.Empty. Example: files [signed, unsigned] give false, and [no displayed file,
        /// signed] give true.
        /// </summary>
        protected async Task<bool> CheckAllSignaturesAsync(INObject task, INObject initAttachment, IModifierBackend backend, IEnumerable<int> executorPositions)
        {
            // Получаем связанные объекты (файлы)
            var relationTargets = task.Relations
                .Where(r => r.Type == RelationType)
                .Select(r => r.TargetId).ToList();

            // Если файлов нет, возвращаем false
            if (!relationTargets.Any())
                return false;

            // Stays false when every related object lacks a displayed file, so "nothing checked"
            // counts as not signed.
            bool isAnySigned = false;

            // Перебираем файлы
            foreach (var targetId in relationTargets)
            {
                // Получаем объект файла
                var attachment = targetId == initAttachment.Id ? initAttachment : await backend.GetObjectAsync(targetId);
                // Получаем отображаемый файл
                var file = attachment?.ActualFileSnapshot.Files.GetDisplayedFile();
                // Если файла нет, пропускаем итерацию
                if (file == null)
                    continue;

                // Проверяем, подписан ли файл
                bool isSigned = file.SignatureRequests.Any(x => x.IsSigned()
                    && executorPositions.Contains(x.PositionId) 
                    && (x.ObjectId == task.Id || x.ObjectId == Guid.Empty));

                // Если файл подписан, устанавливаем isAnySigned в true
                // Если файл не подписан, возвращаем false
                if (isSigned)
                    isAnySigned = true;
                else
                    return false;
            }

            // Возвращаем результат
            return isAnySigned;
        }

        protected IEnumerable<int> GetExecutorPositions(INObject task)
        {
            // A missing attribute and a null array both give an empty list, so the client-trigger
            // checks in subclasses then refuse.
            return task.Attributes.TryGetValue("executor", out var value) ? value.ArrayIntValue ?? Array.Empty<int>() : Array.Empty<int>();
        }
    }
}
