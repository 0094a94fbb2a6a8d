using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tools
{
    static class ObjectChatCreatorExtensions
    {
        /// <summary>
        /// A new chat of the task, named and described as the task, with its initiator, executor
        /// and the people on its auditor positions as members (each once).
        /// </summary>
        public static INChatInfo CreateChat(this ObjectChatCreator creator, ITask task)
        {
            var chatId = Guid.NewGuid();
            var personIds = new[] { task.Initiator?.Id, task.Executor?.Id }
                .Concat((task.Auditors ?? Enumerable.Empty<INOrganisationUnit>()).Select(x => (int?)x.Person))
                .Where(x => x.HasValue && x.Value > 0)
                .Select(x => x.Value)
                .Distinct();
            var members = personIds.Select(x => (INChatMember)new DChatMember { ChatId = chatId, PersonId = x }).ToList();
            return creator.CreateChat(task.Id, chatId, task.Title, task.Description, members, ChatKind.ObjectRelated);
        }
    }
}
