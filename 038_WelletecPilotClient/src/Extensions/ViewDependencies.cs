/*
 * Groups nine service references used by views into one object that can be handed around in place
 * of separate parameters. Among them are the access checker, the compare manager, the extensions
 * service and the multi-select manager.
 */
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.Common;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.Extensions
{
    /// <summary>
    /// Every property is a plain settable auto-property with no checks, so each one stays null
    /// until a caller assigns it.
    /// </summary>
    internal class ViewDependencies
    {
        public IAccessChecker AccessChecker { get; set; }
        public IAnnotationProxy AnnotationProxy { get; set; }
        public ExtensionRenderHostApp ExtensionRenderHostApp { get; set; }
        public ICompareManager CompareManager { get; set; }
        public IHandlerReciever HandlerReceiver { get; set; }
        public ILongProcessDialogManager LongProcessDialogManager { get; set; }
        public ISdkRenderCommandsExtender SdkRenderCommandsExtender { get; set; }
        public IExtensionsService ExtensionsService { get; set; }
        public IMultiSelectManager MultiSelectManager { get; set; }
    }
}
