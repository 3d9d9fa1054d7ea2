/*
 * Generated protobuf message with one repeated field, Controls, of ViewControl messages under
 * field number 1. Parsing reads tags until the input ends, appending a control for each tag 10 and
 * keeping any other field as unknown data. Writing emits the controls and then any unknown fields,
 * so fields this message does not know survive a round trip. Cloning, equality, hashing and
 * merging all cover both the controls and the unknown fields.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace API.ViewModelProtobuf {

#region Messages
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class ViewUpdates : pb::IMessage<ViewUpdates>
    , pb::IBufferMessage
{
  private static readonly pb::MessageParser<ViewUpdates> _parser = new pb::MessageParser<ViewUpdates>(() => new ViewUpdates());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<ViewUpdates> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // Index 1 picks this message from the file descriptor's message list, which holds messages in
    // declaration order.
    get { return global::API.ViewModelProtobuf.ViewUpdatesProtoReflection.Descriptor.MessageTypes[1]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  /// <summary>Field number for the "Controls" field.</summary>
  public const int ControlsFieldNumber = 1;
  /// <summary>
  /// Tag 10 is field 1 with wire type 2 (length-delimited): (1 &lt;&lt; 3) | 2 = 10.
  /// </summary>
  private static readonly pb::FieldCodec<global::API.ViewModelProtobuf.ViewControl> _repeated_controls_codec
      = pb::FieldCodec.ForMessage(10, global::API.ViewModelProtobuf.ViewControl.Parser);
  private readonly pbc::RepeatedField<global::API.ViewModelProtobuf.ViewControl> controls_ = new pbc::RepeatedField<global::API.ViewModelProtobuf.ViewControl>();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ViewUpdates() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ViewUpdates(ViewUpdates other) : this() {
    // Cloning a repeated message field deep-copies each element, so the copy shares no ViewControl
    // with the source.
    controls_ = other.controls_.Clone();
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ViewUpdates Clone() {
    return new ViewUpdates(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pbc::RepeatedField<global::API.ViewModelProtobuf.ViewControl> Controls {
    get { return controls_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as ViewUpdates);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(ViewUpdates other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Compares the controls element by element, in order.
    if(!controls_.Equals(other.controls_)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    // XOR of the parts' hashes, where unknown fields count only when present, matching how Equals
    // treats them.
    int hash = 1;
    hash ^= controls_.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void WriteTo(pb::CodedOutputStream output) {
    // WriteRawMessage goes through the buffer-message interface to InternalWriteTo below.
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    controls_.WriteTo(ref output, _repeated_controls_codec);
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    size += controls_.CalculateSize(_repeated_controls_codec);
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(ViewUpdates other) {
    if (other == null) {
      return;
    }
    // Appends other's controls after this message's own instead of replacing them, as protobuf
    // merging does for repeated fields.
    controls_.Add(other.controls_);
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of input, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          // Any tag other than 10 is kept in the unknown set rather than rejected.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
          // Each tag-10 entry adds one parsed ViewControl, so repeated entries build up in order.
          controls_.AddEntriesFrom(ref input, _repeated_controls_codec);
          break;
        }
      }
    }
  }
}
#endregion

}
#endregion Designer generated code
