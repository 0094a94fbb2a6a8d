/*
 * Defines the protobuf-net messages exchanged over the daemon protocol. One carries a command
 * invocation with its target paths and extra arguments, another carries its result with optional
 * bytes, and a third carries a menu as a tree of items with a header, command id, icon bytes and
 * enabled state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ProtoBuf;

namespace Welletec.Pilot.VirtualFileSystem.ContextMenu
{
  [ComVisible(false), ProtoContract]
  public class CommandInvokeData
  {
    /// <summary>
    /// ProtoMember numbers are the wire field tags, so renumbering one breaks compatibility with
    /// the other side.
    /// </summary>
    [ProtoMember(1)]
    public Guid CommandId { get; set; }

    [ProtoMember(2)]
    public List<string> Paths { get; private set; }

    [ProtoMember(3)]
    public string ExtraArgs { get; set; }

    /// <summary>
    /// Lists are created in the constructors, so a newly built message never holds a null list.
    /// </summary>
    public CommandInvokeData()
    {
      Paths = new List<string>();
    }
  }

  [ComVisible(false), ProtoContract]
  public class CommandInvokeResult
  {
    public CommandInvokeResult()
    {
    }

    [ProtoMember(1)]
    public ShellResult Result { get; set; }

    [ProtoMember(2)]
    public byte[] Data { get; set; }
  }

  [ComVisible(false), ProtoContract]
  public class MenuData
  {
    public MenuData()
    {
      Items = new List<MenuItemData>();
    }

    [ProtoMember(1)]
    public ShellResult Result { get; set; }

    [ProtoMember(2)]
    public List<MenuItemData> Items { get; private set; }
  }

  [ComVisible(false), ProtoContract]
  public class MenuItemData
  {
    public MenuItemData()
    {
      Subitems = new List<MenuItemData>();
    }

    [ProtoMember(1)]
    public string Header { get; set; }

    [ProtoMember(2)]
    public Guid CommandId { get; set; }

    [ProtoMember(3)]
    public byte[] Icon { get; set; }

    [ProtoMember(4)]
    public bool IsEnabled { get; set; }

    [ProtoMember(5)]
    public List<MenuItemData> Subitems { get; private set; }
  }
}
