/*
 * Builds pipelines for four install modes by pairing a Pipeline with a next-action function. Each
 * function is a state machine keyed on the type of the action that just finished: null starts the
 * chain, a known type yields the following action, and a null return ends it. The full installer
 * and the updater check the install folder and download only when no folder is set. The
 * development and system installers load straight into the container.
 */
using System;
using Welletec.Pilot.Client.Extensions.Actions;

namespace Welletec.Pilot.Client.Extensions
{
    static class PipelineFactory
    {
        public static IPipeline CreateInstaller(IPipelineContext context)
        {
            return new Pipeline(context, GetNextInstallerAction);
        }

        public static IPipeline CreateDevelopmentInstaller(IPipelineContext context)
        {
            return new Pipeline(context, GetNextDevelopmentInstallerAction);
        }

        public static IPipeline CreateSystemInstaller(IPipelineContext context)
        {
            return new Pipeline(context, GetNextSystemInstallerAction);
        }

        public static IPipeline CreateUpdater(IPipelineContext context)
        {
            return new Pipeline(context, GetNextUpdaterAction);
        }

        /// <summary>
        /// Example: if InstalledFolder is set after CheckInstallFolderAction, the chain is GetInfo,
        /// CheckInstallFolder, LoadToContainer, ShowBalloonNotification. Without a folder,
        /// Download, UnzipToStorageFolder and MarkAsChecked run before LoadToContainer.
        /// </summary>
        internal static IExtensionInstallAction GetNextInstallerAction(IExtensionInstallAction previousAction,
            IPipelineContext context,
            ExtensionSpecification spec)
        {
            if (previousAction == null)
                return new GetInfoAction(context, spec);

            if (previousAction is GetInfoAction)
                return new CheckInstallFolderAction(context, spec);

            if (previousAction is CheckInstallFolderAction)
            {
                // InstalledFolder is read after CheckInstallFolderAction has run, so its value at
                // that point picks the branch.
                if (!string.IsNullOrEmpty(spec.InstalledFolder))
                    return new LoadToContainerAction(context, spec);
                return new DownloadAction(context, spec);
            }

            if (previousAction is DownloadAction)
                return new UnzipToStorageFolderAction(context, spec);

            if (previousAction is UnzipToStorageFolderAction)
                return new MarkAsCheckedAction(context, spec);

            if (previousAction is MarkAsCheckedAction)
                return new LoadToContainerAction(context, spec);

            if (previousAction is LoadToContainerAction)
                return new ShowBalloonNotificationAction(context, spec);

            if (previousAction is ShowBalloonNotificationAction)
                return null;

            // Any action type this chain never produces, such as one from another chain, throws
            // instead of ending the install.
            throw new InvalidOperationException("Installer state machine is not functioning properly");
        }

        /// <summary>
        /// An existing folder skips straight to the update notification; otherwise the package is
        /// downloaded and unzipped first. Nothing is loaded into the container in this chain.
        /// </summary>
        internal static IExtensionInstallAction GetNextUpdaterAction(
            IExtensionInstallAction previousAction,
            IPipelineContext context,
            ExtensionSpecification spec)
        {
            if (previousAction == null)
                return new GetInfoAction(context, spec);
            if (previousAction is GetInfoAction)
                return new CheckInstallFolderAction(context, spec);
            if (previousAction is CheckInstallFolderAction)
            {
                if (!string.IsNullOrEmpty(spec.InstalledFolder))
                    return new ShowUpdateNotificationAction(context, spec);
                return new DownloadAction(context, spec);
            }

            if (previousAction is DownloadAction)
                return new UnzipToStorageFolderAction(context, spec);

            if (previousAction is UnzipToStorageFolderAction)
                return new ShowUpdateNotificationAction(context, spec);

            if (previousAction is ShowUpdateNotificationAction)
                return null;

            throw new InvalidOperationException("Updater state machine is not functioning properly");
        }

        internal static IExtensionInstallAction GetNextDevelopmentInstallerAction(IExtensionInstallAction previousAction,
            IPipelineContext context,
            ExtensionSpecification spec)
        {
            // Development installs skip the info, folder check and download steps and start with
            // loading into the container.
            if (previousAction == null)
                return new LoadToContainerAction(context, spec);

            if (previousAction is LoadToContainerAction)
                return new ShowBalloonNotificationAction(context, spec);

            if (previousAction is ShowBalloonNotificationAction)
                return null;

            throw new InvalidOperationException("Installer state machine is not functioning properly");
        }

        internal static IExtensionInstallAction GetNextSystemInstallerAction(IExtensionInstallAction previousAction,
            IPipelineContext context,
            ExtensionSpecification spec)
        {
            // System installs load into the container and stop, with no balloon notification.
            if (previousAction == null)
                return new LoadToContainerAction(context, spec);

            if (previousAction is LoadToContainerAction)
                return null;

            throw new InvalidOperationException("Installer state machine is not functioning properly");
        }
    }
}
