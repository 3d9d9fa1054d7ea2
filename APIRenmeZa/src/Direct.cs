/*
 * Describes one link from a source parameter key to a target key and a target type, all stored as
 * XML attributes.
 */
using System.Xml.Serialization;

namespace API.RenmeZa
{
    public class Direct
    {
        [XmlAttribute]
        public string FromKey { get; set; } = string.Empty;
        [XmlAttribute]
        public string ToKey { get; set; } = string.Empty;
        [XmlAttribute]
        public LinkParameterType ToType { get; set; }

        public Direct() { }
    }
}
