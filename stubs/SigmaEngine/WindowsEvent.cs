// Part of the Sigma engine stand-in (see Program.cs): one Windows event record read from its XML.

using System.Xml;
using System.Xml.Linq;

namespace SigmaEngine;

public sealed class WindowsEvent
{
    public static readonly XNamespace EventNamespace = "http://schemas.microsoft.com/win/2004/08/events/event";

    /// <summary>Field name → value. EventData/Data[@Name] items, plus EventID, Provider, Channel,
    /// Computer from System when EventData does not name them already. Names compare case-insensitively.</summary>
    public IReadOnlyDictionary<string, string> Fields { get; }

    public string Provider { get; }
    public int? EventId { get; }

    private WindowsEvent(Dictionary<string, string> fields, string provider, int? eventId)
    {
        Fields = fields;
        Provider = provider;
        EventId = eventId;
    }

    /// <summary>Reads the record, or returns null with the reason.</summary>
    public static WindowsEvent TryParse(string xml, out string error)
    {
        error = null;
        if (string.IsNullOrWhiteSpace(xml))
        {
            error = "Event log data is empty.";
            return null;
        }

        XDocument doc;
        try
        {
            doc = XDocument.Parse(xml);
        }
        catch (XmlException ex)
        {
            error = "Event log data is not well-formed XML: " + ex.Message;
            return null;
        }

        XElement root = doc.Root;
        if (root == null || root.Name != EventNamespace + "Event")
        {
            error = $"Root element is {root?.Name}, expected {{{EventNamespace}}}Event.";
            return null;
        }

        var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (XElement data in root.Elements(EventNamespace + "EventData").Elements(EventNamespace + "Data"))
        {
            string name = (string)data.Attribute("Name");
            if (string.IsNullOrEmpty(name)) continue;
            fields.TryAdd(name, data.Value);
        }

        XElement system = root.Element(EventNamespace + "System");
        string provider = (string)system?.Element(EventNamespace + "Provider")?.Attribute("Name") ?? "";
        string eventIdText = system?.Element(EventNamespace + "EventID")?.Value?.Trim();
        int? eventId = int.TryParse(eventIdText, out int id) ? id : null;

        if (eventIdText != null) fields.TryAdd("EventID", eventIdText);
        if (provider != "") fields.TryAdd("Provider_Name", provider);
        AddSystemValue(fields, system, "Channel");
        AddSystemValue(fields, system, "Computer");

        return new WindowsEvent(fields, provider, eventId);
    }

    private static void AddSystemValue(Dictionary<string, string> fields, XElement system, string name)
    {
        string value = system?.Element(EventNamespace + name)?.Value;
        if (value != null) fields.TryAdd(name, value);
    }
}
