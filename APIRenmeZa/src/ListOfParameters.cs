/*
 * Forms the root element of the motion parameters XML: one parameter list per group, plus the list
 * of key-to-key links that the serializer reads from the default file.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace API.RenmeZa
{
    [XmlRoot("MotionParameters")]
    public class ListOfParameters
    {
        public List<Parameter> Actuators { get; set; }
        public List<Parameter> Platform { get; set; }
        public List<Parameter> Algorithms { get; set; }
        public List<Parameter> EngineVibration { get; set; }
        public List<Parameter> DK2 { get; set; }
        public List<Parameter> DK6 { get; set; }
        public List<Parameter> DIS { get; set; }

        /// <summary>
        /// The serializer checks this list for null before reading it; the group lists are read
        /// without such a check.
        /// </summary>
        public List<Direct> LinksDirect { get; set; }

        public ListOfParameters() { }
    }
}
