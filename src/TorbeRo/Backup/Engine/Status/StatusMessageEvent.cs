/*
 * Carries one message, its callback event type and whether it concerns a plan. Only the
 * constructor sets these three values.
 */
namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// A message published to the bandwidth monitor's listeners.
    /// </summary>
    public class StatusMessageEvent
    {
        public StatusMessageEvent(string message, CallBackEventTypes eventType, bool isPlanEvent)
        {
            Message = message;
            EventType = eventType;
            IsPlanEvent = isPlanEvent;
        }

        public string Message { get; private set; }

        public CallBackEventTypes EventType { get; private set; }

        public bool IsPlanEvent { get; private set; }
    }
}
