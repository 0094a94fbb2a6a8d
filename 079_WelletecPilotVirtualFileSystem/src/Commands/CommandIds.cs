/*
 * Fixed Guid identifiers by which the drive's commands are named, so that the side that offers a
 * command and the side that carries it out agree on which one is meant. The class holds no other
 * state and has no methods: whoever receives a command id compares it with these fields. Each
 * literal is parsed once, when the class is first touched, and the values are then shared and
 * never change. The values themselves are the contract, so changing one splits the two sides until
 * both use the new value.
 */
using System;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    /// <summary>
    /// Identifiers of the drive's commands (menu items and shell requests name a command by it).
    /// </summary>
    public static class CommandIds
    {
        /// <summary>
        /// A Guid has no constant form in C#, so these are static readonly fields rather than
        /// const; they cannot serve as case labels and must be matched by equality. A literal that
        /// failed to parse would make the type initializer throw, and every field of the class
        /// would then be unreachable.
        /// </summary>
        public static readonly Guid AppendPublish = new Guid("c73134b0-bac8-5f0e-9a04-8518c95a53db");
        public static readonly Guid AppendPublishAndCommit = new Guid("c6dde3e5-773b-568c-be3b-c2d2ad9716f4");
        public static readonly Guid AttachTo = new Guid("bc521a23-026f-5904-8389-564f16dceb52");
        public static readonly Guid AttachToReviewTask = new Guid("b6278728-80f1-5d05-9129-189a215e1352");
        public static readonly Guid AttachToTask = new Guid("145c55a2-7930-5400-8670-48b878480a3e");
        public static readonly Guid AttachToTaskFromTemplate = new Guid("ecc8e346-bc12-5c89-acdd-548dfa6b2f7c");
        public static readonly Guid AttachToTaskSubMenu = new Guid("a66a1acb-bec4-5680-b65b-34ed35c80e76");
        public static readonly Guid AttachToWorkflowSubMenu = new Guid("2738c23a-ddf2-525c-be97-a95b36b06c33");
        /// <summary>
        /// Every value must differ from all the others here: two fields holding the same Guid could
        /// not be told apart by any code matching on them.
        /// </summary>
        public static readonly Guid BuildContextMenu = new Guid("672641bb-3bdc-5f41-a651-8b0ef3bd9f99");
        public static readonly Guid Commit = new Guid("241b14f1-4066-5a93-b580-e7cc0156d68c");
        public static readonly Guid CopyLink = new Guid("d2c5c902-d20a-5ba7-80de-dbbe8075b975");
        public static readonly Guid DescriptionNonInteractive = new Guid("7dafe3a9-d527-58a0-a0fd-20264505e671");
        public static readonly Guid Discard = new Guid("16a84660-9294-5a26-a556-de0bf119e08d");
        public static readonly Guid Download = new Guid("0fcac72e-2ccd-56d8-86fb-462bd6d5bc3a");
        public static readonly Guid Freeze = new Guid("a9fbf4aa-0886-576c-9b3c-18e56a2d47c6");
        public static readonly Guid GcCollect = new Guid("3f375345-2509-5ba1-bebc-0f37b8b359a1");
        public static readonly Guid GetLatestVersion = new Guid("78c53c7d-37b2-5cb0-aea2-c418399593eb");
        public static readonly Guid Lock = new Guid("176d86b3-b21a-53ab-b715-55dd158fc3ca");
        public static readonly Guid Publish = new Guid("bf6abda3-2bad-57c2-8179-e7211a33708b");
        public static readonly Guid PublishAndCommit = new Guid("1dfce0db-8252-56de-8055-3fe66dc25735");
        public static readonly Guid QuitClient = new Guid("6197882b-622d-5eb7-9e3f-8306fc1e97b8");
        public static readonly Guid Revert = new Guid("8862017e-1401-5b86-b819-c5e2b524d3f0");
        /// <summary>
        /// This entry lives in the same id space as the commands, so the same uniqueness rule holds
        /// for it.
        /// </summary>
        public static readonly Guid Separator = new Guid("7fbdd079-a346-53b8-94d2-33c3bb026362");
        public static readonly Guid SharingSettings = new Guid("3748340c-19c4-53ea-92d7-d032e3181b52");
        public static readonly Guid ShowAllPrinters = new Guid("7a792888-291c-5890-b6b9-88f25d1d89c6");
        public static readonly Guid ShowChat = new Guid("9680a0a2-62f5-5d88-96cf-0e97882ad6e5");
        public static readonly Guid ShowConnectionSettings = new Guid("6f19e37b-8683-574c-9ac2-7f1c17f4c7dc");
        public static readonly Guid ShowDocument = new Guid("f5d177e4-f638-564b-b31e-90f1242d05e6");
        public static readonly Guid ShowHistory = new Guid("aa0758f5-f32a-5c50-99ca-30d54c679f1a");
        public static readonly Guid ShowProjectsExplorer = new Guid("be5ece89-cd31-5ac3-b59c-b932de86595e");
        public static readonly Guid ShowProperties = new Guid("e9d5ac98-fced-5dff-a87d-ec58e034ac02");
        public static readonly Guid ShowRecycleBin = new Guid("7407891b-573a-5100-bcba-19384ae02e6a");
        public static readonly Guid Subsribe = new Guid("deee53f4-b50d-54e0-a29b-b474767c8a59");
        public static readonly Guid Unfreeze = new Guid("f24c46cc-6f80-5169-8569-7b4e76d61f13");
        public static readonly Guid Unlock = new Guid("7ebc1bc0-6465-53fe-88f8-9f3d74f766ab");
        public static readonly Guid Unmount = new Guid("185da6f2-3702-52a6-a977-4d81618bdf95");
        public static readonly Guid Unsubscribe = new Guid("34964ce7-f484-5657-b1c4-2a174d94d263");
        public static readonly Guid UpdateFilesAttributes = new Guid("a2c846fd-f282-5f7f-b260-d599f7758a35");
    }
}
