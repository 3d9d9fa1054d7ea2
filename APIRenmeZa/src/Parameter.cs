/*
 * Holds one named setting as XML attributes: a numeric Value clamped by Minimum and Maximum, a
 * separate StringValue, a Type that decides which of the two GetValue returns and in what form,
 * and an access level.
 */
using System;
using System.Xml.Serialization;

namespace API.RenmeZa
{
    public class Parameter
    {
        private double _minimum;
        private double _maximum;

        [XmlAttribute]
        public string Key { get; set; } = string.Empty;

        [XmlAttribute]
        public double Value { get; set; }

        [XmlAttribute]
        public ParameterType Type { get; set; } = ParameterType.Double;

        [XmlAttribute]
        public string StringValue { get; set; } = string.Empty;

        [XmlAttribute]
        public double Minimum
        {
            get => _minimum;
            // Clamping happens only when a bound is set, not when Value is set, so a later
            // SetValue can go past either bound. For example, with Value 5, setting Minimum to 10
            // makes Value 10.
            set
            {
                _minimum = value;
                if (Value < _minimum)
                {
                    Value = _minimum;
                }
            }
        }

        [XmlAttribute]
        public double Maximum
        {
            get => _maximum;
            set
            {
                _maximum = value;
                if (Value > _maximum)
                {
                    Value = _maximum;
                }
            }
        }

        [XmlAttribute]
        public AccessLevel Access { get; set; } = AccessLevel.Advanced;

        public Parameter() { }

        /// <summary>
        /// Integer and Boolean are derived from Value. Convert.ToInt32 rounds to the nearest whole
        /// number, with halves going to the even one, so 2.5 gives 2 and 3.5 gives 4. Any nonzero
        /// Value gives true.
        /// </summary>
        public object GetValue()
        {
            switch(Type)
            {
                case ParameterType.Double:
                    return Value;
                case ParameterType.Integer:
                    return Convert.ToInt32(Value);
                case ParameterType.Boolean:
                    return Convert.ToBoolean(Value);
                case ParameterType.String:
                    return StringValue;
                default:
                    return null;
            }
        }

        public void SetValue(double value)
        {
            Value = value;
        }

        public void SetValue(int value)
        {
            Value = value;
        }

        public void SetValue(bool value)
        {
            // true is stored as 1 and false as 0.
            Value = Convert.ToDouble(value);
        }

        /// <summary>
        /// Only StringValue changes, and Value keeps its previous number.
        /// </summary>
        public void SetValue(string value)
        {
            StringValue = value;
        }
    }
}
