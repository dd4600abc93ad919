/*
 * Describes one refresh: either an announced change, built by the public constructor as not
 * external and with no stub until an event matches it, or an incoming event that matched nothing,
 * built by FromExternal. Equality covers all six properties, which lets Distinct in RefreshManager
 * drop repeats of the same event.
 */
using CIA_CSS;
using MSC.VC.Common.Service.Logging;
using MSC.VC.Common.VueCentric;
using NORVOTRO.Model;

namespace NORVOTRO.Util.Refresh
{
    public class RefreshRequest
    {
        public ObjectType TargetType { get; set; }
        public Operation OperationType { get; set; }
        public long IEN { get; set; }
        public bool SourceIsExternal { get; set; }
        public string EventType { get; set; }
        public string EventStub { get; set; }

        public RefreshRequest(ObjectType objectType, Operation operationType, long ien, string eventName)
        {
            TargetType = objectType;
            OperationType = operationType;
            IEN = ien;
            EventType = eventName;

            SourceIsExternal = false;
        }

        private RefreshRequest()
        {
        }

        /// <summary>
        /// Reads the IEN from piece 1 with -1 as fallback and casts piece 3 to Operation with 1 as
        /// fallback; the object type comes from the name's last segment.
        /// </summary>
        public static RefreshRequest FromExternal(string eventType, string eventStub)
        {
            var t = RefreshManager.GetObjectType(eventType);
            var o = (Operation)eventStub.Piece(3).ToLongDef(1);

            return new RefreshRequest
            {
                SourceIsExternal = true,
                EventType = eventType,
                EventStub = eventStub,
                TargetType = t,
                IEN = eventStub.Piece(1).ToLongDef(-1),
                OperationType = o
            };
        }

        public override bool Equals(object obj)
        {
            if (obj is RefreshRequest other)
            {
                return
                    IEN == other.IEN &&
                    TargetType == other.TargetType &&
                    OperationType == other.OperationType &&
                    SourceIsExternal == other.SourceIsExternal &&
                    EventType == other.EventType &&
                    EventStub == other.EventStub;
            }
            return false;
        }

        /// <summary>
        /// Hashes only the event name and stub when both are set, otherwise the four other
        /// properties. Equal requests share all six values, so they always take the same branch and
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -1689159667;

            // if we have a specific event, use that to hash records
            if (EventType == null || EventStub == null)
            {
                hashCode = hashCode * -1521134295 + TargetType.GetHashCode();
                hashCode = hashCode * -1521134295 + OperationType.GetHashCode();
                hashCode = hashCode * -1521134295 + IEN.GetHashCode();
                hashCode = hashCode * -1521134295 + SourceIsExternal.GetHashCode();
            }
            else
            {
                hashCode = hashCode * -1521134295 + EventType.GetHashCode();
                hashCode = hashCode * -1521134295 + EventStub.GetHashCode();
            }

            return hashCode;
        }
    }
}
