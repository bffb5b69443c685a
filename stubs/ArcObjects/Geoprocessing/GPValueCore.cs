// A stand-in for ArcObjects, not the real library: the geoprocessing value, data type, domain and message interfaces of esriGeodatabase.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A geoprocessing data type: makes values from text.</summary>
    public interface IGPDataType
    {
        string Name { get; }
        IGPValue CreateValue(string text);
    }

    /// <summary>A geoprocessing value: text in, text out. Field (gdb helper) implements it with the field name as text.</summary>
    public interface IGPValue
    {
        IGPDataType DataType { get; }
        string GetAsText();
        /// <summary>Sets the value from text; returns null when accepted, else an error message.</summary>
        IGPMessage SetAsText(string text);
        bool IsEmpty();
    }

    /// <summary>A parameter's domain (field types, geometry types, coded values, ...).</summary>
    public interface IGPDomain
    {
    }

    public enum esriGPMessageType
    {
        esriGPMessageTypeInformative = 4,
        esriGPMessageTypeWarning = 50,
        esriGPMessageTypeError = 100
    }

    public enum esriGPMessageSeverity
    {
        esriGPMessageSeverityInformative = 0,
        esriGPMessageSeverityWarning = 1,
        esriGPMessageSeverityError = 2
    }

    public interface IGPMessage
    {
        esriGPMessageType Type { get; set; }
        string Description { get; set; }
        bool IsWarning();
    }

    public interface IGPMessages
    {
        int Count { get; }
        IGPMessage GetMessage(int index);
        /// <summary>The messages as an array of IGPMessage (after validation: one per parameter).</summary>
        IArray Messages { get; }
        esriGPMessageSeverity MaxSeverity { get; }
        void AddMessage(string message);
        void AddWarning(string message);
        void AddError(int errorCode, string message);
    }
}

namespace ESRI.ArcGIS.Geodatabase
{
    public class GPMessage : IGPMessage
    {
        public GPMessage() { Description = string.Empty; }

        public GPMessage(esriGPMessageType type, int errorCode, string description)
        {
            Type = type;
            ErrorCode = errorCode;
            Description = description ?? string.Empty;
        }

        public esriGPMessageType Type { get; set; }
        public string Description { get; set; }
        public int ErrorCode { get; set; }

        public bool IsWarning() { return Type == esriGPMessageType.esriGPMessageTypeWarning; }

        /// <summary>Severity of one message: 2 error, 1 warning, 0 anything else.</summary>
        public static esriGPMessageSeverity SeverityOf(IGPMessage message)
        {
            if (message == null) return esriGPMessageSeverity.esriGPMessageSeverityInformative;
            if (message.Type == esriGPMessageType.esriGPMessageTypeError) return esriGPMessageSeverity.esriGPMessageSeverityError;
            if (message.Type == esriGPMessageType.esriGPMessageTypeWarning) return esriGPMessageSeverity.esriGPMessageSeverityWarning;
            return esriGPMessageSeverity.esriGPMessageSeverityInformative;
        }

        public override string ToString() { return Description; }
    }

    /// <summary>A list of messages; MaxSeverity is worked out from the messages as they are now,
    /// so a message whose Type a tool changes afterwards counts with its new type.</summary>
    public class GPMessages : IGPMessages
    {
        private readonly ESRI.ArcGIS.esriSystem.Array items = new ESRI.ArcGIS.esriSystem.Array();

        public int Count { get { return items.Count; } }

        public IGPMessage GetMessage(int index) { return (IGPMessage)items.get_Element(index); }

        public IArray Messages { get { return items; } }

        public esriGPMessageSeverity MaxSeverity
        {
            get
            {
                esriGPMessageSeverity max = esriGPMessageSeverity.esriGPMessageSeverityInformative;
                for (int i = 0; i < items.Count; i++)
                {
                    esriGPMessageSeverity s = GPMessage.SeverityOf(items.get_Element(i) as IGPMessage);
                    if (s > max) max = s;
                }
                return max;
            }
        }

        public void Add(IGPMessage message) { items.Add(message); }

        public void AddMessage(string message)
        {
            items.Add(new GPMessage(esriGPMessageType.esriGPMessageTypeInformative, 0, message));
        }

        public void AddWarning(string message)
        {
            items.Add(new GPMessage(esriGPMessageType.esriGPMessageTypeWarning, 0, message));
        }

        public void AddError(int errorCode, string message)
        {
            items.Add(new GPMessage(esriGPMessageType.esriGPMessageTypeError, errorCode, message));
        }
    }

    public class GPMessagesClass : GPMessages { }
}
