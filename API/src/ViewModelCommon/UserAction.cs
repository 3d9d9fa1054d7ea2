/*
 * Wraps the protobuf UserAction message so that callers work with the shared enums and plain
 * properties. Each property reads and writes the message directly, so there is no second copy to
 * keep in step. An instance is built empty or parsed from received bytes, and Serialize writes the
 * current message out. SetValue stores a typed value in the field that Type selects, so Type must
 * be set first.
 */
using System;
using System.IO;
using Google.Protobuf;

namespace API.ViewModelCommon
{
    public class UserAction
    {
        private readonly ViewModelProtobuf.UserAction _userAction;

        public string Key
        {
            get => _userAction.Key;
            set => _userAction.Key = value;
        }

        public UserActions Action
        {
            // Plain numeric casts: a wire value with no matching member still casts without error.
            get => (UserActions) _userAction.Action;
            set => _userAction.Action = (ViewModelProtobuf.UserAction.Types.UserActions) value;
        }
        
        public ValueType Type
        {
            get => (ValueType) _userAction.Type;
            set => _userAction.Type = (ViewModelProtobuf.UserAction.Types.ValueType) value;
        }

        public double Value
        {
            get => _userAction.Value;
            set => _userAction.Value = value;
        }
        
        public string StringValue
        {
            get => _userAction.StringValue;
            set => _userAction.StringValue = value;
        }

        public UserAction()
        {
            _userAction = new ViewModelProtobuf.UserAction();
        }

        public UserAction(byte[] data)
        {
            // Malformed data makes the protobuf parser throw here.
            _userAction = ViewModelProtobuf.UserAction.Parser.ParseFrom(data);
        }

        public byte[] Serialize()
        {
            using var stream = new MemoryStream();
            _userAction.WriteTo(stream);
            return stream.ToArray();
        }

        public bool SetValue(object value)
        {
            // Every numeric kind goes into the one double Value, so Integer 5 becomes 5.0 and
            // Boolean true becomes 1.0. On a type mismatch the field is reset to 0.0 or to empty
            // and false is returned. A Type outside the four kinds changes nothing and returns
            // true.
            var result = true;
            if (Type == ValueType.Double)
            {
                if (value is double)
                    Value = (double)value;
                else
                {
                    result = false;
                    Value = 0.0;
                }
            }
            else if (Type == ValueType.Integer)
            {
                // Only a boxed int passes, so a long or short holding the same number fails the
                // check.
                if (value is int)
                    Value = (double)(int)value;
                else
                {
                    result = false;
                    Value = 0.0;
                }
            }
            else if (Type == ValueType.Boolean)
            {
                if (value is bool)
                    Value = (bool)value ? 1.0 : 0.0;
                else
                {
                    result = false;
                    Value = 0.0;
                }
            }
            else if (Type == ValueType.String)
            {
                if (value is string)
                    StringValue = (string)value;
                else
                {
                    result = false;
                    StringValue = string.Empty;
                }
            }

            return result;
        }
    }
}
