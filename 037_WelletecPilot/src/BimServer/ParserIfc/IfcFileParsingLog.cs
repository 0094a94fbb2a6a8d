/*
 * Serilog sink that collects rendered log messages per managed thread, so a caller can fetch and
 * clear the text logged on its own thread after parsing. Messages beginning with "Entity", and
 * those carrying an exception, are also forwarded to an optional log4net logger set with AddBimLog
 * and removed with CleanBimLog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using log4net;
using Serilog.Core;
using Serilog.Events;

namespace Welletec.Pilot.BimServer.ParserIfc
{
   public class IfcFileParsingLog : ILogEventSink
   {
       private ILog _bimLogger;

      readonly Dictionary<int, StringBuilder> _messagesByThreadId = new();
       public void AddBimLog(ILog bimLog)
       {
           _bimLogger = bimLog;
       }

       public void CleanBimLog()
       {
           _bimLogger = null;
       }

       public void Emit(LogEvent logEvent)
       {
           var message = logEvent.RenderMessage();
           if (message.StartsWith("Entity"))
           {
               _bimLogger?.Warn(logEvent.Level + ": " + message);
           }
           Append(logEvent.Level + ": " + message);
           if (logEvent.Exception != null)
           {
               _bimLogger?.Error("Ifc Initialization Exception: \n" + message);
               Append("Exception: \n" + message);
           }
       }

       /// <summary>
       /// Must be called on the same thread that did the logging, since buffers are keyed by
       /// managed thread id; returns null if nothing was logged there.
       /// </summary>
       public string GetAndDeleteThreadMessages()
       {
           lock (_messagesByThreadId)
           {
               var threadId = GetThreadId();
               if (_messagesByThreadId.TryGetValue(threadId, out var messages))
               {
                   var result = messages.ToString();
                   _messagesByThreadId.Remove(threadId);
                   return result;
               }
           }
           return null;
       }

       private void Append(string message)
       {
           try
           {
               lock (_messagesByThreadId)
               {
                   var threadId = GetThreadId();
                   if (!_messagesByThreadId.TryGetValue(threadId, out var messages))
                   {
                       // Capacity and maximum are both 600 characters; an append past the maximum
                       // throws, and the empty catch drops that line instead of failing the
                       // logging call.
                       messages = new StringBuilder(600, 600);
                       _messagesByThreadId.Add(threadId, messages);
                   }

                   messages.AppendLine(message);
               }
           }
           catch (Exception )
           {
           }            
       }

       private int GetThreadId()
       {
           return Thread.CurrentThread.ManagedThreadId;
       }
   }
   
}
