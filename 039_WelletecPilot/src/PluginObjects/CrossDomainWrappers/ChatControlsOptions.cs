/*
 * Holds chat control display options in a mutable object that is passed by reference across
 * application domains. All three flags start true, and each With method changes one flag and
 * returns the same instance so calls can be chained.
 */
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers
{
  public class ChatControlsOptions : System.MarshalByRefObject, IChatControlsOptions
  {
    public ChatControlsOptions()
    {
      ShowChatInfo = true;
      ShowTabHeaders = true;
      ShowObjectCaption = true;
    }

    public bool ShowChatInfo { get; private set; }
    public bool ShowTabHeaders { get; private set; }
    public bool ShowObjectCaption { get; private set; }
    /// <summary>
    /// Starts empty. The reference never changes, but callers may add or remove ids.
    /// </summary>
    public List<int> VirtualChatMembers { get; } = new List<int>();
    public IChatControlsOptions WithShowChatInfo(bool value)
    {
      ShowChatInfo = value;
      return this;
    }

    public IChatControlsOptions WithShowTabHeaders(bool value)
    {
      ShowTabHeaders = value;
      return this;
    }

    public IChatControlsOptions WithShowObjectCaption(bool value)
    {
      ShowObjectCaption = value;
      return this;
    }
  }
}
