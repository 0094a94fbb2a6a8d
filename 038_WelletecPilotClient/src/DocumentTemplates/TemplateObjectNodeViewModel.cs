/*
 * Tree node view model for template objects, plus a factory that builds it in place of the plain
 * object node, so the tree shows each template's document type after its name.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using System;

namespace Welletec.Pilot.Client.DocumentTemplates
{
    internal class TemplateObjectNodeViewModel : ObjectNodeViewModel
    {
        public TemplateObjectNodeViewModel(
            IObject storageItem,
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties,
            NodeViewModel realNode = null)
            : base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties, realNode)
        {
        }

        public override string Title
        {
            get
            {
                // Example: base title "Report" with a type titled "Act" gives "Report - Act"; with
                // no attribute, or a null value, the base title is returned and no type lookup
                // happens.
                var title = base.Title;
                DValue idt;
                if(_storageItem.Attributes.TryGetValue("Document_template_type_id_0D8595C0-45CF-4C98-8AB2-EE5C9276DE3E",out idt)
                    && idt.Value != null)
                {
                    // The type is looked up in the repository on every read of Title, by the
                    // integer held in the attribute.
                    var type = _contextWrapper.GetRepository().GetType(Convert.ToInt32(idt.Value));
                    title += " - " + type.Title;
                }
                return title;
            }
        }
    }

    internal class TemplateObjectNodeViewModelFactory : NodeViewModelFactoryBase
    {
        protected override NodeViewModel CreateObjectNodeViewModel(IObject obj, IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory, INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties)
        {
            return new TemplateObjectNodeViewModel(obj, viewModelContext, nodeFactory, behaviorFactory, viewProperties, null);
        }
    }
}
