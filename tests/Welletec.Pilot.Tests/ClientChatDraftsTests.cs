/*
 * Points the layout serializer's application settings at a store keyed by a product name and a
 * user name, with the product name unique to each test. It then checks that UnsentMessagesContext
 * saves a chat draft and that a later instance loads it. Instances find the same draft only
 * through the shared store. Changing the user on the name provider makes a new instance see
 * another user's settings. Dispose deletes the roaming and local folders the store may have
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Common;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // 038's unsent chat messages: a draft typed into a chat (text and attachments) is kept in the
    // user's settings through the serializer ClientApp sets up, and found again by the next session.
    public sealed class ClientChatDraftsTests : IDisposable
    {
        private sealed class PilotUser : IUserNameProvider
        {
            public string UserName { get; set; }
        }

        private readonly string _product = "Pilot-Tests-" + Guid.NewGuid().ToString("N");
        private readonly string _localCache = Path.Combine(Path.GetTempPath(), "pilot-drafts-" + Guid.NewGuid().ToString("N"));
        private readonly PilotUser _user = new PilotUser { UserName = "srv-ann" };

        public ClientChatDraftsTests()
        {
            LayoutSerializer.SetApplicationSettingsSerializer(
                new SettingsSerializer(new SettingsStoreFactory(_user, _localCache), new CommonKnownTypeProvider(), _product));
        }

        public void Dispose()
        {
            // The roaming settings folder sits under ApplicationData in a folder named for this
            // test's product. It and the local cache folder are deleted only if they exist.
            var roaming = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WELLETEC", _product);
            foreach (var folder in new[] { roaming, _localCache })
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
        }

        [Fact]
        public void Draft_is_found_by_the_next_session_of_its_user_and_an_emptied_draft_is_dropped()
        {
            var chat = Guid.NewGuid();
            var file = Guid.NewGuid();
            // The draft is text plus the ids of attached files, saved for one chat id.
            new UnsentMessagesContext().Save(chat, "see the drawing", new List<Guid> { file });

            var next = new UnsentMessagesContext();
            Assert.Equal("see the drawing", next.Load(chat).Item1);
            Assert.Equal(file, Assert.Single(next.Load(chat).Item2));

            // The same provider object reports another user name, so a new context reads a
            // different user's store, where the draft is absent. The name is switched back for the
            // rest of the test.
            _user.UserName = "srv-bob";
            Assert.Null(new UnsentMessagesContext().Load(chat));
            _user.UserName = "srv-ann";

            // Saving empty text with no attachments removes the draft, so a fresh context loads
            // null.
            next.Save(chat, string.Empty, new List<Guid>());
            Assert.Null(new UnsentMessagesContext().Load(chat));
        }
    }
}
