/*
 * XML-serializer mapping for a Windows event record: an Event root in the event schema namespace,
 * a System section whose TimeCreated carries a SystemTime attribute, and an EventData list of Data
 * elements, each with a Name attribute and a text value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace bridaRex.AntiRansomware.Agent.Detection.LogEvent
{
    [XmlRoot("Event", Namespace="http://schemas.microsoft.com/win/2004/08/events/event", IsNullable=false)]
    public class Event
    {
        public EventSystem System { get; set; }
        [XmlArrayItem("Data", IsNullable=false)]
        public List<EventData> EventData { get; set; } = new List<EventData>();
    }
    
    public class EventData
    {
        [XmlAttribute]
        public string Name { get; set; } = null;
        [XmlText]
        public string Value { get; set; } = null;
    }
    
    public class EventSystem
    {
        public EventSystemTimeCreated TimeCreated { get; set; }
    }
    
    public class EventSystemTimeCreated
    {
        [XmlAttribute]
        public System.DateTime SystemTime { get; set; }
    }
}
