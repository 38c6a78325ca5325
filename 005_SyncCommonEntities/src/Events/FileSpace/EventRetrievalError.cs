/*
 * EnumMember sets each serialized string; TooManyEvents shares EventsNotAvailable's numeric value,
 * zero.
 */
using System.Runtime.Serialization;

namespace Sync.Common.Entities.Events.FileSpace
{
  public enum EventRetrievalError
  {   
    [EnumMember(Value = "EventsNotAvailable")]
    EventsNotAvailable,
    [EnumMember(Value = "Forbidden")]
    Forbidden,
    [EnumMember(Value = "DoesNotExist")]
    DoesNotExist,
    [EnumMember(Value = "TooManyEvents")]
    TooManyEvents = EventsNotAvailable
  }
}
