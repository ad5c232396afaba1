using System;
using NLog;
using NLog.Targets;

namespace Dalmemex.Common.Log
{
    /// <summary>
    /// Цель NLog, передающая каждое сообщение журнала подписчикам события EventReceived.
    /// </summary>
    public sealed class MemoryEventTarget : Target
    {
        public event Action<LogEventInfo> EventReceived;

        protected override void Write(LogEventInfo logEvent)
        {
            EventReceived?.Invoke(logEvent);
        }
    }
}
