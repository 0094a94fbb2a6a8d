using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// A task or workflow template as the text stored in a template object's attribute: the
    /// changes that create the task (or the workflow with its stages and tasks), and the type of
    /// the template's root object, in protobuf, Base64 encoded.
    /// </summary>
    public static class TaskTemplateSerializer
    {
        /// <summary>
        /// The root is the new workflow among the changes, else the new task, else the first
        /// changed object.
        /// </summary>
        public static string Serialize(IEnumerable<INChange> changes, IReadOnlyDictionary<int, INType> types)
        {
            var list = changes.ToList();
            var created = list.Where(x => x.Old == null && x.New != null).ToList();
            var root = created.FirstOrDefault(x => types.TryGetValue(x.New.TypeId, out var type) && type.IsWorkflowType())
                       ?? created.FirstOrDefault(x => types.TryGetValue(x.New.TypeId, out var type) && type.IsTaskType())
                       ?? list.First();

            var template = new TemplateValue { TypeId = root.New.TypeId };
            template.Changes.AddRange(list.Select(x => x.Dto));

            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, template);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static TemplateValue Deserialize(string value)
        {
            using (var stream = new MemoryStream(Convert.FromBase64String(value)))
            {
                return Serializer.Deserialize<TemplateValue>(stream);
            }
        }
    }
}
