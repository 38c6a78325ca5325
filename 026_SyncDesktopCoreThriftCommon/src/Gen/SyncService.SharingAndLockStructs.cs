/*
 * Defines the argument and result messages that the sync client and its local service exchange,
 * each converted to and from a Thrift protocol stream by its own Read and Write methods. Property
 * setters record which fields have been assigned in a per-class Isset struct. Write emits only
 * fields that are both flagged and non-null, and Read sets the flags again through the same
 * setters. The result classes carry either a return value or one declared exception, and their
 * Write emits at most one of them, checking NotFound before OperationFailed. Every Read and Write
 * brackets its work with recursion-depth bookkeeping on the protocol, so nested structs count
 * toward the protocol's depth limit.
 */
#pragma warning disable 1591
#pragma warning disable 1591

namespace Sync.Desktop.Core.Thrift.Common.Gen {
    public partial class SyncService {
        /// <summary>
        /// how to receive result for getSyncFolder function from SyncService service
        /// </summary>
        public partial class getSyncFolder_result : global::Thrift.Protocol.TBase {
            /// <summary>
            /// One flag per result slot, kept apart from the values so that "never assigned" can be
            /// told from "assigned". The Serializable attribute lets the flags travel with the
            /// owning object under .NET binary serialization.
            /// </summary>
            [global::System.SerializableAttribute()]
            public struct Isset {
                /// <summary>
                /// Marks the plain return value, which Read and Write place under field ID 0.
                /// </summary>
                public bool success;
                /// <summary>
                /// Marks the OperationFailed exception slot, which Read and Write place under field
                /// ID 1.
                /// </summary>
                public bool operationFailed;
            }

            /// <summary>
            /// Fills this result from a serialized struct. Fields may come in any order and any of
            /// them may be absent. The loop runs until the Stop marker, and each known ID is stored
            /// only when its wire type matches.
            /// </summary>
            public void Read (global::Thrift.Protocol.TProtocol iprot) {
                // Counts one nesting level on the protocol, which throws when its configured limit
                // is passed. This keeps deeply nested input from exhausting the stack. The finally
                // block below undoes the count.
                iprot.IncrementRecursionDepth();
                try
                {
                    global::Thrift.Protocol.TField field;
                    iprot.ReadStructBegin();
                    // The end of the struct is signalled only by a Stop field, not by a field
                    // count, so the loop has no other exit apart from an exception.
                    while (true)
                    {
                        field = iprot.ReadFieldBegin();
                        // The Stop marker carries no ID or payload, so the loop breaks before the
                        // switch and before ReadFieldEnd.
                        if (field.Type == global::Thrift.Protocol.TType.Stop) { 
                            break;
                        }
                        switch (field.ID)
                        {
                            // ID 0 is Thrift's slot for a method's normal return value. Here it
                            // carries the sync folder path as a string.
                            case 0:
                                if (field.Type == global::Thrift.Protocol.TType.String) {
                                    Success = iprot.ReadString();
                                } else { 
                                    // A string expected but a different type arriving is consumed
                                    // and discarded rather than rejected. In that case Success
                                    // stays unassigned and its flag stays false.
                                    global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                }
                                break;
                            case 1:
                                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                                    // A new exception object is created for each occurrence and
                                    // fills itself from the nested struct. Assigning through the
                                    // property also sets the operationFailed flag.
                                    OperationFailed = new global::Sync.Desktop.Core.Thrift.Common.Gen.OperationFailedException();
                                    OperationFailed.Read(iprot);
                                }
                                else
                                {
                                    global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                }
                                break;
                            // IDs this class does not know are read past and dropped, so a sender
                            // with extra fields can still be parsed.
                            default: 
                                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                break;
                        }
                        // Closes each field in turn. Some protocols need this call to keep their
                        // position in step with the stream.
                        iprot.ReadFieldEnd();
                    }
                    iprot.ReadStructEnd();
                }
                finally
                {
                    // Runs even when reading throws, so the protocol's depth counter goes back to
                    // its value from before this call.
                    iprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Serializes the result as a struct with at most one field. The return value takes
            /// priority, and the exception is written only when the success flag is clear.
            /// </summary>
            public void Write(global::Thrift.Protocol.TProtocol oprot) {
                oprot.IncrementRecursionDepth();
                try
                {
                    // The struct name is passed to the protocol. Binary-style protocols ignore it
                    // and only field IDs and types reach the stream.
                    var struc = new global::Thrift.Protocol.TStruct("getSyncFolder_result");
                    oprot.WriteStructBegin(struc);
                    var field = new global::Thrift.Protocol.TField();
                    
                    // Only the flag decides which branch runs. When success is flagged, the
                    // OperationFailed branch is skipped even if Success turns out to be null and
                    // nothing is written.
                    if (this.__isset.success) {
                        // A flagged but null path writes no field, so the reader sees an empty
                        // result with neither slot set.
                        if (Success != null) {
                            field.Name = "Success";
                            field.Type = global::Thrift.Protocol.TType.String;
                            field.ID = 0;
                            oprot.WriteFieldBegin(field);
                            oprot.WriteString(Success);
                            oprot.WriteFieldEnd();
                        }
                    } else if (this.__isset.operationFailed) {
                        // Reached only when success is not flagged. The exception struct
                        // serializes itself between the field header and field end.
                        if (OperationFailed != null) {
                            field.Name = "OperationFailed";
                            field.Type = global::Thrift.Protocol.TType.Struct;
                            field.ID = 1;
                            oprot.WriteFieldBegin(field);
                            OperationFailed.Write(oprot);
                            oprot.WriteFieldEnd();
                        }
                    }
                    // The Stop marker is what the reader's loop waits for. Without it, the reader
                    // would go on consuming bytes that belong to whatever follows.
                    oprot.WriteFieldStop();
                    oprot.WriteStructEnd();
                }
                finally
                {
                    oprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Builds a debug string such as "getSyncFolder_result(Success: &lt;path&gt;)". A slot
            /// is listed only when it is both flagged and non-null, and an empty result prints as
            /// "getSyncFolder_result()".
            /// </summary>
            public override string ToString() {
                var __sb = new global::System.Text.StringBuilder("getSyncFolder_result(");
                // Tracks whether a separator is needed. The first listed slot gets none, and each
                // later one is preceded by ", ".
                bool __first = true;
                if (Success != null && __isset.success) {
                    if(!__first) { __sb.Append(", "); }
                    __first = false;
                    __sb.Append("Success: ");
                    __sb.Append(Success);
                }
                if (OperationFailed != null && __isset.operationFailed) {
                    if(!__first) { __sb.Append(", "); }
                    __first = false;
                    __sb.Append("OperationFailed: ");
                    // When both slots are flagged, both are printed here, even though Write would
                    // emit only Success.
                    __sb.Append(OperationFailed== null ? "<null>" : OperationFailed.ToString());
                }
                __sb.Append(")");
                return __sb.ToString();
            }
        }

        /// <summary>
        /// argument for setFilesEditorInfo function in SyncService service
        /// </summary>
        [global::System.SerializableAttribute()]

        public partial class setFilesEditorInfo_args : global::Thrift.Protocol.TBase {
            /// <summary>
            /// Backing store for the list of editor file states sent in the request. It is null
            /// until assigned.
            /// </summary>
            private System.Collections.Generic.List<EditorFileStateInfo> _Infos;
            /// <summary>
            /// Public so generated code and callers can read or clear flags directly. Clearing a
            /// flag hides the field from Write and ToString without touching the value.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.SyncService.setFilesEditorInfo_args.Isset __isset;
            [global::System.SerializableAttribute()]
            public struct Isset {
                public bool infos;
            }

            /// <summary>
            /// The setter is the only place inside this class that raises the infos flag. Read goes
            /// through it, so a parsed list is always flagged.
            /// </summary>
            public System.Collections.Generic.List<EditorFileStateInfo> Infos {
                get {
                    return _Infos;
                }
                set {
                    // The flag is raised even when null is assigned. Write still omits the field
                    // in that case, because it checks for null as well.
                    __isset.infos = true;
                    this._Infos = value;
                }
            }

            /// <summary>
            /// Applies to the parameterless constructor. A new instance has a null list and a
            /// cleared flag, so writing it yields an empty struct.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]

            public setFilesEditorInfo_args() {
            }

            /// <summary>
            /// Reads the request, whose only known field is ID 1 holding a list of
            /// EditorFileStateInfo structs. Other IDs, or ID 1 with a non-list type, are skipped.
            /// </summary>
            public void Read (global::Thrift.Protocol.TProtocol iprot) {
                iprot.IncrementRecursionDepth();
                try
                {
                    global::Thrift.Protocol.TField field;
                    iprot.ReadStructBegin();
                    while (true)
                    {
                        field = iprot.ReadFieldBegin();
                        if (field.Type == global::Thrift.Protocol.TType.Stop) { 
                            break;
                        }
                        switch (field.ID)
                        {
                            case 1:
                                // Only the outer type is checked here. The element type in the
                                // list header is not compared before each element is read as a
                                // struct.
                                if (field.Type == global::Thrift.Protocol.TType.List) {
                                    {
                                        // Each occurrence of the field starts a new list, so if ID
                                        // 1 appeared twice only the last list would remain.
                                        Infos = new System.Collections.Generic.List<EditorFileStateInfo>();
                                        // The header gives the element count. For example, a
                                        // header with count 3 makes the loop below run exactly
                                        // three times.
                                        global::Thrift.Protocol.TList _list0 = iprot.ReadListBegin();
                                        // A count of zero skips the loop and leaves an empty but
                                        // non-null, flagged list.
                                        for( int _i1 = 0; _i1 < _list0.Count; ++_i1)
                                        {
                                            EditorFileStateInfo _elem2 = new EditorFileStateInfo();
                                            // Each element is a new object that reads its own
                                            // nested struct from the current stream position.
                                            _elem2.Read(iprot);
                                            Infos.Add(_elem2);
                                        }
                                        // Must follow the last element so that the protocol can
                                        // close the list before the next field header.
                                        iprot.ReadListEnd();
                                    }
                                } else { 
                                    global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                }
                                break;
                            default: 
                                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                break;
                        }
                        iprot.ReadFieldEnd();
                    }
                    iprot.ReadStructEnd();
                }
                finally
                {
                    iprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Writes the request struct. The list field appears only when it has been assigned and
            /// is non-null; otherwise just the Stop marker is emitted.
            /// </summary>
            public void Write(global::Thrift.Protocol.TProtocol oprot) {
                oprot.IncrementRecursionDepth();
                try
                {
                    var struc = new global::Thrift.Protocol.TStruct("setFilesEditorInfo_args");
                    oprot.WriteStructBegin(struc);
                    var field = new global::Thrift.Protocol.TField();
                    // An empty but non-null list still passes this check and is written with a
                    // count of zero.
                    if (Infos != null && __isset.infos) {
                        field.Name = "infos";
                        field.Type = global::Thrift.Protocol.TType.List;
                        field.ID = 1;
                        oprot.WriteFieldBegin(field);
                        {
                            // The header fixes the element type as Struct and uses the current
                            // Count. For two infos, it writes (Struct, 2) followed by two struct
                            // bodies, so the list must not change during the write.
                            oprot.WriteListBegin(new global::Thrift.Protocol.TList(global::Thrift.Protocol.TType.Struct, Infos.Count));
                            // Each element is written by calling its own Write, so every entry
                            // must be non-null.
                            foreach (EditorFileStateInfo _iter3 in Infos)
                            {
                                _iter3.Write(oprot);
                            }
                            oprot.WriteListEnd();
                        }
                        oprot.WriteFieldEnd();
                    }
                    oprot.WriteFieldStop();
                    oprot.WriteStructEnd();
                }
                finally
                {
                    oprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Lists the infos field only when it is flagged and non-null. With it unset, the
            /// output is "setFilesEditorInfo_args()".
            /// </summary>
            public override string ToString() {
                var __sb = new global::System.Text.StringBuilder("setFilesEditorInfo_args(");
                bool __first = true;
                if (Infos != null && __isset.infos) {
                    if(!__first) { __sb.Append(", "); }
                    __first = false;
                    __sb.Append("Infos: ");
                    // The list object is passed straight to Append, which uses the list's own
                    // ToString rather than formatting each element.
                    __sb.Append(Infos);
                }
                __sb.Append(")");
                return __sb.ToString();
            }
        }

        /// <summary>
        /// how to receive result for setFilesEditorInfo function from SyncService service
        /// </summary>
        [global::System.SerializableAttribute()]

        public partial class setFilesEditorInfo_result : global::Thrift.Protocol.TBase {

            /// <summary>
            /// The result of setFilesEditorInfo has neither fields nor flags, so a reply signals
            /// only that the call completed.
            /// </summary>
            public setFilesEditorInfo_result() {
            }

            /// <summary>
            /// Consumes the struct without keeping anything. Every field, known or not, goes
            /// through the default skip until the Stop marker.
            /// </summary>
            public void Read (global::Thrift.Protocol.TProtocol iprot) {
                iprot.IncrementRecursionDepth();
                try
                {
                    global::Thrift.Protocol.TField field;
                    iprot.ReadStructBegin();
                    while (true)
                    {
                        field = iprot.ReadFieldBegin();
                        if (field.Type == global::Thrift.Protocol.TType.Stop) { 
                            break;
                        }
                        switch (field.ID)
                        {
                            // With no declared fields, the switch has only its default branch, so
                            // any content a sender adds is discarded.
                            default: 
                                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                break;
                        }
                        iprot.ReadFieldEnd();
                    }
                    iprot.ReadStructEnd();
                }
                finally
                {
                    iprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Always writes an empty struct: the struct begin, the Stop marker and the struct end.
            /// </summary>
            public void Write(global::Thrift.Protocol.TProtocol oprot) {
                oprot.IncrementRecursionDepth();
                try
                {
                    var struc = new global::Thrift.Protocol.TStruct("setFilesEditorInfo_result");
                    oprot.WriteStructBegin(struc);

                    // The Stop marker is written straight after the struct begin, since this
                    // result has no fields to emit.
                    oprot.WriteFieldStop();
                    oprot.WriteStructEnd();
                }
                finally
                {
                    oprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Always yields "setFilesEditorInfo_result()".
            /// </summary>
            public override string ToString() {
                var __sb = new global::System.Text.StringBuilder("setFilesEditorInfo_result(");
                __sb.Append(")");
                return __sb.ToString();
            }
        }

        [global::System.SerializableAttribute()]

        public partial class stopInternalSharing_args : global::Thrift.Protocol.TBase {
            /// <summary>
            /// Local file system path whose internal sharing is to stop. It is null until assigned.
            /// </summary>
            private string _LocalPath;
            /// <summary>
            /// Raised by the LocalPath setter. Write and ToString need both this flag and a
            /// non-null path before they emit the field.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.SyncService.stopInternalSharing_args.Isset __isset;
            [global::System.SerializableAttribute()]
            public struct Isset {
                public bool localPath;
            }

            /// <summary>
            /// Assigning, even null, raises the localPath flag. Read assigns through here, so a
            /// received path is always flagged.
            /// </summary>
            public string LocalPath {
                get {
                    return _LocalPath;
                }
                set {
                    __isset.localPath = true;
                    this._LocalPath = value;
                }
            }

            /// <summary>
            /// The constructor leaves the path null and unflagged, so a default instance writes
            /// only the Stop marker.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]

            public stopInternalSharing_args() {
            }

            /// <summary>
            /// Reads the request, which has a single known string field, ID 1. An ID of 1 with
            /// another type, or any other ID, is skipped, and LocalPath keeps its earlier value and
            /// flag.
            /// </summary>
            public void Read (global::Thrift.Protocol.TProtocol iprot) {
                iprot.IncrementRecursionDepth();
                try
                {
                    global::Thrift.Protocol.TField field;
                    iprot.ReadStructBegin();
                    while (true)
                    {
                        field = iprot.ReadFieldBegin();
                        if (field.Type == global::Thrift.Protocol.TType.Stop) { 
                            break;
                        }
                        switch (field.ID)
                        {
                            case 1:
                                if (field.Type == global::Thrift.Protocol.TType.String) {
                                    // A received string replaces any earlier value. If the field
                                    // arrived twice, only the later path would be kept.
                                    LocalPath = iprot.ReadString();
                                } else { 
                                    global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                }
                                break;
                            default: 
                                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                break;
                        }
                        // Closes the current field before the next header is read, matching
                        // ReadFieldBegin above.
                        iprot.ReadFieldEnd();
                    }
                    iprot.ReadStructEnd();
                }
                finally
                {
                    iprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Emits the path as string field 1 when it is flagged and non-null, then the Stop
            /// marker.
            /// </summary>
            public void Write(global::Thrift.Protocol.TProtocol oprot) {
                oprot.IncrementRecursionDepth();
                try
                {
                    var struc = new global::Thrift.Protocol.TStruct("stopInternalSharing_args");
                    oprot.WriteStructBegin(struc);
                    var field = new global::Thrift.Protocol.TField();
                    // An empty string is non-null and is therefore written. Only null or an
                    // unflagged path is left out.
                    if (LocalPath != null && __isset.localPath) {
                        field.Name = "localPath";
                        field.Type = global::Thrift.Protocol.TType.String;
                        field.ID = 1;
                        oprot.WriteFieldBegin(field);
                        oprot.WriteString(LocalPath);
                        oprot.WriteFieldEnd();
                    }
                    oprot.WriteFieldStop();
                    oprot.WriteStructEnd();
                }
                finally
                {
                    oprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// For example, a flagged path "C:\Sync\a" prints as
            /// "stopInternalSharing_args(LocalPath: C:\Sync\a)". An unset one prints as
            /// "stopInternalSharing_args()".
            /// </summary>
            public override string ToString() {
                var __sb = new global::System.Text.StringBuilder("stopInternalSharing_args(");
                bool __first = true;
                if (LocalPath != null && __isset.localPath) {
                    if(!__first) { __sb.Append(", "); }
                    __first = false;
                    __sb.Append("LocalPath: ");
                    __sb.Append(LocalPath);
                }
                __sb.Append(")");
                return __sb.ToString();
            }
        }

        [global::System.SerializableAttribute()]

        public partial class stopInternalSharing_result : global::Thrift.Protocol.TBase {
            /// <summary>
            /// Filled when the service replies with a not-found error. It shares field ID 1 in Read
            /// and Write.
            /// </summary>
            private Sync.Desktop.Core.Thrift.Common.Gen.NotFoundException _NotFound;
            /// <summary>
            /// Filled when the service replies with a failed-operation error, under field ID 2.
            /// </summary>
            private Sync.Desktop.Core.Thrift.Common.Gen.OperationFailedException _OperationFailed;
            /// <summary>
            /// Tracks which of the two exception slots has been assigned. Write uses it to choose
            /// the single slot to send.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.SyncService.stopInternalSharing_result.Isset __isset;
            [global::System.SerializableAttribute()]
            public struct Isset {
                public bool notFound;
                public bool operationFailed;
            }

            /// <summary>
            /// Assigning raises the notFound flag even for null. That is enough to stop Write from
            /// considering OperationFailed.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.NotFoundException NotFound {
                get {
                    return _NotFound;
                }
                set {
                    __isset.notFound = true;
                    this._NotFound = value;
                }
            }

            /// <summary>
            /// Assigning raises the operationFailed flag. That flag only takes effect in Write when
            /// notFound is clear.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.OperationFailedException OperationFailed {
                get {
                    return _OperationFailed;
                }
                set {
                    __isset.operationFailed = true;
                    this._OperationFailed = value;
                }
            }

            /// <summary>
            /// A fresh result has no exception slot set, so it writes as an empty struct, which has
            /// the shape of a reply with no error.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]

            public stopInternalSharing_result() {
            }

            /// <summary>
            /// Reads the reply. ID 1 becomes NotFound and ID 2 becomes OperationFailed, each only
            /// when sent as a struct. If both arrive, both are kept and flagged.
            /// </summary>
            public void Read (global::Thrift.Protocol.TProtocol iprot) {
                iprot.IncrementRecursionDepth();
                try
                {
                    global::Thrift.Protocol.TField field;
                    iprot.ReadStructBegin();
                    while (true)
                    {
                        field = iprot.ReadFieldBegin();
                        if (field.Type == global::Thrift.Protocol.TType.Stop) { 
                            break;
                        }
                        switch (field.ID)
                        {
                            // The NotFound payload is read into a new exception object. A later
                            // duplicate of ID 1 would replace it.
                            case 1:
                                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                                    NotFound = new global::Sync.Desktop.Core.Thrift.Common.Gen.NotFoundException();
                                    NotFound.Read(iprot);
                                } else { 
                                    global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                }
                                break;
                            // Handled separately from ID 1, so a reply may fill both slots even
                            // though this class's own Write never sends both.
                            case 2:
                                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                                    OperationFailed = new global::Sync.Desktop.Core.Thrift.Common.Gen.OperationFailedException();
                                    OperationFailed.Read(iprot);
                                } else { 
                                    global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                }
                                break;
                            default: 
                                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                break;
                        }
                        iprot.ReadFieldEnd();
                    }
                    iprot.ReadStructEnd();
                }
                finally
                {
                    iprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Writes at most one exception. NotFound goes first, OperationFailed is used only when
            /// notFound is unflagged, and with neither flagged just the Stop marker is written.
            /// </summary>
            public void Write(global::Thrift.Protocol.TProtocol oprot) {
                oprot.IncrementRecursionDepth();
                try
                {
                    var struc = new global::Thrift.Protocol.TStruct("stopInternalSharing_result");
                    oprot.WriteStructBegin(struc);
                    var field = new global::Thrift.Protocol.TField();
                    
                    // This is an if/else chain on the flags. With both flagged, only NotFound can
                    // be written, and if NotFound is null at that point, no field is written at
                    // all.
                    if (this.__isset.notFound) {
                        if (NotFound != null) {
                            field.Name = "NotFound";
                            field.Type = global::Thrift.Protocol.TType.Struct;
                            field.ID = 1;
                            oprot.WriteFieldBegin(field);
                            NotFound.Write(oprot);
                            oprot.WriteFieldEnd();
                        }
                    } else if (this.__isset.operationFailed) {
                        if (OperationFailed != null) {
                            field.Name = "OperationFailed";
                            field.Type = global::Thrift.Protocol.TType.Struct;
                            field.ID = 2;
                            oprot.WriteFieldBegin(field);
                            OperationFailed.Write(oprot);
                            oprot.WriteFieldEnd();
                        }
                    }
                    // Ends the struct so the reader's loop stops. It is written whichever branch
                    // ran, including when none did.
                    oprot.WriteFieldStop();
                    oprot.WriteStructEnd();
                }
                finally
                {
                    oprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Prints each slot that is flagged and non-null. For example, a reply with only
            /// NotFound set shows "stopInternalSharing_result(NotFound: ...)".
            /// </summary>
            public override string ToString() {
                var __sb = new global::System.Text.StringBuilder("stopInternalSharing_result(");
                bool __first = true;
                if (NotFound != null && __isset.notFound) {
                    if(!__first) { __sb.Append(", "); }
                    __first = false;
                    __sb.Append("NotFound: ");
                    // The null test inside repeats the outer condition, so this always takes the
                    // ToString branch of the exception.
                    __sb.Append(NotFound== null ? "<null>" : NotFound.ToString());
                }
                if (OperationFailed != null && __isset.operationFailed) {
                    if(!__first) { __sb.Append(", "); }
                    __first = false;
                    __sb.Append("OperationFailed: ");
                    __sb.Append(OperationFailed== null ? "<null>" : OperationFailed.ToString());
                }
                __sb.Append(")");
                return __sb.ToString();
            }
        }

        [global::System.SerializableAttribute()]

        public partial class leaveInternalShare_args : global::Thrift.Protocol.TBase {
            /// <summary>
            /// Local path of the share to be left. It is null until assigned through the property.
            /// </summary>
            private string _LocalPath;
            /// <summary>
            /// Raised by the setter. Write needs it together with a non-null path before it emits
            /// field 1.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.SyncService.leaveInternalShare_args.Isset __isset;
            [global::System.SerializableAttribute()]
            public struct Isset {
                public bool localPath;
            }

            /// <summary>
            /// Read assigns through this setter as well, so a path received on the wire is always
            /// flagged.
            /// </summary>
            public string LocalPath {
                get {
                    return _LocalPath;
                }
                set {
                    __isset.localPath = true;
                    this._LocalPath = value;
                }
            }

            /// <summary>
            /// The parameterless constructor leaves the path unset, so an unassigned request writes
            /// only the Stop marker.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]

            public leaveInternalShare_args() {
            }

            /// <summary>
            /// Reads field 1 as the path when it arrives as a string. Every other ID or type is
            /// consumed and dropped.
            /// </summary>
            public void Read (global::Thrift.Protocol.TProtocol iprot) {
                iprot.IncrementRecursionDepth();
                try
                {
                    global::Thrift.Protocol.TField field;
                    iprot.ReadStructBegin();
                    while (true)
                    {
                        field = iprot.ReadFieldBegin();
                        if (field.Type == global::Thrift.Protocol.TType.Stop) { 
                            break;
                        }
                        switch (field.ID)
                        {
                            case 1:
                                if (field.Type == global::Thrift.Protocol.TType.String) {
                                    // A second occurrence of ID 1 would overwrite the first path.
                                    LocalPath = iprot.ReadString();
                                } else { 
                                    global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                }
                                break;
                            default: 
                                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                break;
                        }
                        iprot.ReadFieldEnd();
                    }
                    iprot.ReadStructEnd();
                }
                finally
                {
                    // Restores the depth counter even when a read fails partway through the
                    // struct.
                    iprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Emits the path as string field 1 when flagged and non-null, then the Stop marker.
            /// The request shape matches stopInternalSharing_args, so only the struct name differs.
            /// </summary>
            public void Write(global::Thrift.Protocol.TProtocol oprot) {
                oprot.IncrementRecursionDepth();
                try
                {
                    var struc = new global::Thrift.Protocol.TStruct("leaveInternalShare_args");
                    oprot.WriteStructBegin(struc);
                    var field = new global::Thrift.Protocol.TField();
                    // An empty path is still written. Only null or an unflagged path is omitted.
                    if (LocalPath != null && __isset.localPath) {
                        field.Name = "localPath";
                        field.Type = global::Thrift.Protocol.TType.String;
                        field.ID = 1;
                        oprot.WriteFieldBegin(field);
                        oprot.WriteString(LocalPath);
                        oprot.WriteFieldEnd();
                    }
                    oprot.WriteFieldStop();
                    oprot.WriteStructEnd();
                }
                finally
                {
                    oprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Shows "LocalPath: &lt;path&gt;" only for a flagged, non-null path. Otherwise it
            /// returns "leaveInternalShare_args()".
            /// </summary>
            public override string ToString() {
                var __sb = new global::System.Text.StringBuilder("leaveInternalShare_args(");
                bool __first = true;
                if (LocalPath != null && __isset.localPath) {
                    if(!__first) { __sb.Append(", "); }
                    __first = false;
                    __sb.Append("LocalPath: ");
                    __sb.Append(LocalPath);
                }
                __sb.Append(")");
                return __sb.ToString();
            }
        }

        [global::System.SerializableAttribute()]

        public partial class leaveInternalShare_result : global::Thrift.Protocol.TBase {
            /// <summary>
            /// The not-found error slot of the reply, carried in field 1.
            /// </summary>
            private Sync.Desktop.Core.Thrift.Common.Gen.NotFoundException _NotFound;
            /// <summary>
            /// The failed-operation error slot, carried in field 2.
            /// </summary>
            private Sync.Desktop.Core.Thrift.Common.Gen.OperationFailedException _OperationFailed;
            /// <summary>
            /// The flags here let Write choose a single error to send and let ToString skip
            /// unassigned slots.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.SyncService.leaveInternalShare_result.Isset __isset;
            [global::System.SerializableAttribute()]
            public struct Isset {
                public bool notFound;
                public bool operationFailed;
            }

            /// <summary>
            /// Assigning raises notFound, which then takes priority over OperationFailed when
            /// writing.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.NotFoundException NotFound {
                get {
                    return _NotFound;
                }
                set {
                    __isset.notFound = true;
                    this._NotFound = value;
                }
            }

            /// <summary>
            /// Raises operationFailed. Write uses that flag only when notFound is clear.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.OperationFailedException OperationFailed {
                get {
                    return _OperationFailed;
                }
                set {
                    __isset.operationFailed = true;
                    this._OperationFailed = value;
                }
            }

            /// <summary>
            /// A new reply has no error set and writes as an empty struct.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]

            public leaveInternalShare_result() {
            }

            /// <summary>
            /// Reads whichever exception structs are present. Both slots may end up filled if a
            /// sender includes both IDs.
            /// </summary>
            public void Read (global::Thrift.Protocol.TProtocol iprot) {
                iprot.IncrementRecursionDepth();
                try
                {
                    global::Thrift.Protocol.TField field;
                    iprot.ReadStructBegin();
                    while (true)
                    {
                        field = iprot.ReadFieldBegin();
                        if (field.Type == global::Thrift.Protocol.TType.Stop) { 
                            break;
                        }
                        switch (field.ID)
                        {
                            case 1:
                                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                                    // A new exception object reads the nested struct and replaces
                                    // any earlier one.
                                    NotFound = new global::Sync.Desktop.Core.Thrift.Common.Gen.NotFoundException();
                                    NotFound.Read(iprot);
                                } else { 
                                    global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                }
                                break;
                            case 2:
                                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                                    // Only a Struct-typed field 2 is taken. Any other type is
                                    // skipped and leaves the slot untouched.
                                    OperationFailed = new global::Sync.Desktop.Core.Thrift.Common.Gen.OperationFailedException();
                                    OperationFailed.Read(iprot);
                                } else { 
                                    global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                }
                                break;
                            default: 
                                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                break;
                        }
                        iprot.ReadFieldEnd();
                    }
                    iprot.ReadStructEnd();
                }
                finally
                {
                    iprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Sends NotFound if it is flagged, otherwise OperationFailed if that is flagged,
            /// otherwise no field, then always the Stop marker.
            /// </summary>
            public void Write(global::Thrift.Protocol.TProtocol oprot) {
                oprot.IncrementRecursionDepth();
                try
                {
                    var struc = new global::Thrift.Protocol.TStruct("leaveInternalShare_result");
                    oprot.WriteStructBegin(struc);
                    var field = new global::Thrift.Protocol.TField();
                    
                    // Because this is an else-if, a flagged NotFound wins over a flagged
                    // OperationFailed. A flagged but null NotFound produces no field.
                    if (this.__isset.notFound) {
                        if (NotFound != null) {
                            field.Name = "NotFound";
                            field.Type = global::Thrift.Protocol.TType.Struct;
                            field.ID = 1;
                            oprot.WriteFieldBegin(field);
                            NotFound.Write(oprot);
                            oprot.WriteFieldEnd();
                        }
                    } else if (this.__isset.operationFailed) {
                        if (OperationFailed != null) {
                            field.Name = "OperationFailed";
                            field.Type = global::Thrift.Protocol.TType.Struct;
                            field.ID = 2;
                            oprot.WriteFieldBegin(field);
                            OperationFailed.Write(oprot);
                            oprot.WriteFieldEnd();
                        }
                    }
                    oprot.WriteFieldStop();
                    oprot.WriteStructEnd();
                }
                finally
                {
                    oprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Lists both errors when both are flagged and non-null, separated by ", ". Write would
            /// send only the first of them.
            /// </summary>
            public override string ToString() {
                var __sb = new global::System.Text.StringBuilder("leaveInternalShare_result(");
                bool __first = true;
                if (NotFound != null && __isset.notFound) {
                    if(!__first) { __sb.Append(", "); }
                    __first = false;
                    __sb.Append("NotFound: ");
                    __sb.Append(NotFound== null ? "<null>" : NotFound.ToString());
                }
                if (OperationFailed != null && __isset.operationFailed) {
                    if(!__first) { __sb.Append(", "); }
                    __first = false;
                    __sb.Append("OperationFailed: ");
                    __sb.Append(OperationFailed== null ? "<null>" : OperationFailed.ToString());
                }
                __sb.Append(")");
                return __sb.ToString();
            }
        }

        [global::System.SerializableAttribute()]

        public partial class lockServerFile_args : global::Thrift.Protocol.TBase {
            /// <summary>
            /// Local path of the file to lock on the server. It is null until assigned.
            /// </summary>
            private string _LocalPath;
            /// <summary>
            /// Raised by the setter. Write omits the path unless this flag is set and the path is
            /// non-null.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.SyncService.lockServerFile_args.Isset __isset;
            [global::System.SerializableAttribute()]
            public struct Isset {
                public bool localPath;
            }

            /// <summary>
            /// Assigning, including null, raises the flag. Read's assignment therefore flags any
            /// received path.
            /// </summary>
            public string LocalPath {
                get {
                    return _LocalPath;
                }
                set {
                    __isset.localPath = true;
                    this._LocalPath = value;
                }
            }

            /// <summary>
            /// The constructor assigns nothing, so the first write of an untouched instance is an
            /// empty struct.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]

            public lockServerFile_args() {
            }

            /// <summary>
            /// Reads the single known string field, ID 1. Any other field is skipped, so the path
            /// stays unassigned when the sender omits it.
            /// </summary>
            public void Read (global::Thrift.Protocol.TProtocol iprot) {
                iprot.IncrementRecursionDepth();
                try
                {
                    global::Thrift.Protocol.TField field;
                    iprot.ReadStructBegin();
                    while (true)
                    {
                        field = iprot.ReadFieldBegin();
                        if (field.Type == global::Thrift.Protocol.TType.Stop) { 
                            break;
                        }
                        switch (field.ID)
                        {
                            case 1:
                                if (field.Type == global::Thrift.Protocol.TType.String) {
                                    // Overwrites any earlier path if ID 1 repeats.
                                    LocalPath = iprot.ReadString();
                                } else { 
                                    global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                }
                                break;
                            default: 
                                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                break;
                        }
                        iprot.ReadFieldEnd();
                    }
                    iprot.ReadStructEnd();
                }
                finally
                {
                    iprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Writes the path under ID 1 as a string, then the Stop marker. The argument shape
            /// matches the other path-only requests.
            /// </summary>
            public void Write(global::Thrift.Protocol.TProtocol oprot) {
                oprot.IncrementRecursionDepth();
                try
                {
                    var struc = new global::Thrift.Protocol.TStruct("lockServerFile_args");
                    oprot.WriteStructBegin(struc);
                    var field = new global::Thrift.Protocol.TField();
                    // Both checks are needed: the flag covers "never assigned", and the null test
                    // covers "assigned null".
                    if (LocalPath != null && __isset.localPath) {
                        field.Name = "localPath";
                        field.Type = global::Thrift.Protocol.TType.String;
                        field.ID = 1;
                        oprot.WriteFieldBegin(field);
                        oprot.WriteString(LocalPath);
                        oprot.WriteFieldEnd();
                    }
                    oprot.WriteFieldStop();
                    oprot.WriteStructEnd();
                }
                finally
                {
                    oprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Produces "lockServerFile_args(LocalPath: &lt;path&gt;)" for a flagged, non-null path
            /// and "lockServerFile_args()" otherwise.
            /// </summary>
            public override string ToString() {
                var __sb = new global::System.Text.StringBuilder("lockServerFile_args(");
                bool __first = true;
                if (LocalPath != null && __isset.localPath) {
                    if(!__first) { __sb.Append(", "); }
                    __first = false;
                    __sb.Append("LocalPath: ");
                    __sb.Append(LocalPath);
                }
                __sb.Append(")");
                return __sb.ToString();
            }
        }

        [global::System.SerializableAttribute()]

        public partial class lockServerFile_result : global::Thrift.Protocol.TBase {
            /// <summary>
            /// Set when the lock reply reports the path as not found, under field 1.
            /// </summary>
            private Sync.Desktop.Core.Thrift.Common.Gen.NotFoundException _NotFound;
            /// <summary>
            /// Set when the lock reply reports a failed operation, under field 2.
            /// </summary>
            private Sync.Desktop.Core.Thrift.Common.Gen.OperationFailedException _OperationFailed;
            /// <summary>
            /// Write uses these flags to send at most one of the two errors.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.SyncService.lockServerFile_result.Isset __isset;
            [global::System.SerializableAttribute()]
            public struct Isset {
                public bool notFound;
                public bool operationFailed;
            }

            /// <summary>
            /// The assignment flags the slot. A flagged NotFound blocks OperationFailed from being
            /// written.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.NotFoundException NotFound {
                get {
                    return _NotFound;
                }
                set {
                    __isset.notFound = true;
                    this._NotFound = value;
                }
            }

            /// <summary>
            /// Flagged on assignment, but written only when NotFound is unflagged.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.OperationFailedException OperationFailed {
                get {
                    return _OperationFailed;
                }
                set {
                    __isset.operationFailed = true;
                    this._OperationFailed = value;
                }
            }

            /// <summary>
            /// Starts with both slots unset, so writing it sends an empty reply with no error.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]

            public lockServerFile_result() {
            }

            /// <summary>
            /// Reads the lock reply. Struct fields with ID 1 and 2 fill NotFound and
            /// OperationFailed, and everything else is skipped until Stop.
            /// </summary>
            public void Read (global::Thrift.Protocol.TProtocol iprot) {
                iprot.IncrementRecursionDepth();
                try
                {
                    global::Thrift.Protocol.TField field;
                    iprot.ReadStructBegin();
                    while (true)
                    {
                        field = iprot.ReadFieldBegin();
                        if (field.Type == global::Thrift.Protocol.TType.Stop) { 
                            break;
                        }
                        switch (field.ID)
                        {
                            case 1:
                                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                                    // A new exception object is built for each ID 1 field, so
                                    // repeats keep only the last one.
                                    NotFound = new global::Sync.Desktop.Core.Thrift.Common.Gen.NotFoundException();
                                    NotFound.Read(iprot);
                                } else { 
                                    global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                }
                                break;
                            case 2:
                                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                                    // Read independently of ID 1, so this class may hold both
                                    // errors after reading even though its own Write sends one.
                                    OperationFailed = new global::Sync.Desktop.Core.Thrift.Common.Gen.OperationFailedException();
                                    OperationFailed.Read(iprot);
                                } else { 
                                    global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                }
                                break;
                            default: 
                                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                break;
                        }
                        iprot.ReadFieldEnd();
                    }
                    iprot.ReadStructEnd();
                }
                finally
                {
                    iprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Emits a single exception field chosen by flag order, NotFound then OperationFailed,
            /// followed by the Stop marker.
            /// </summary>
            public void Write(global::Thrift.Protocol.TProtocol oprot) {
                oprot.IncrementRecursionDepth();
                try
                {
                    var struc = new global::Thrift.Protocol.TStruct("lockServerFile_result");
                    oprot.WriteStructBegin(struc);
                    var field = new global::Thrift.Protocol.TField();
                    
                    // With both flags set and NotFound non-null, only field 1 goes out. With
                    // NotFound flagged but null, nothing goes out.
                    if (this.__isset.notFound) {
                        if (NotFound != null) {
                            field.Name = "NotFound";
                            field.Type = global::Thrift.Protocol.TType.Struct;
                            field.ID = 1;
                            oprot.WriteFieldBegin(field);
                            NotFound.Write(oprot);
                            oprot.WriteFieldEnd();
                        }
                    } else if (this.__isset.operationFailed) {
                        if (OperationFailed != null) {
                            field.Name = "OperationFailed";
                            field.Type = global::Thrift.Protocol.TType.Struct;
                            field.ID = 2;
                            oprot.WriteFieldBegin(field);
                            OperationFailed.Write(oprot);
                            oprot.WriteFieldEnd();
                        }
                    }
                    // Written whatever the branch result, so even an error-free reply is a
                    // well-formed empty struct.
                    oprot.WriteFieldStop();
                    oprot.WriteStructEnd();
                }
                finally
                {
                    oprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// For example, with only OperationFailed set, the output is
            /// "lockServerFile_result(OperationFailed: ...)". With nothing set, it is
            /// "lockServerFile_result()".
            /// </summary>
            public override string ToString() {
                var __sb = new global::System.Text.StringBuilder("lockServerFile_result(");
                bool __first = true;
                if (NotFound != null && __isset.notFound) {
                    if(!__first) { __sb.Append(", "); }
                    __first = false;
                    __sb.Append("NotFound: ");
                    __sb.Append(NotFound== null ? "<null>" : NotFound.ToString());
                }
                if (OperationFailed != null && __isset.operationFailed) {
                    if(!__first) { __sb.Append(", "); }
                    __first = false;
                    __sb.Append("OperationFailed: ");
                    __sb.Append(OperationFailed== null ? "<null>" : OperationFailed.ToString());
                }
                __sb.Append(")");
                return __sb.ToString();
            }
        }

        [global::System.SerializableAttribute()]

        public partial class unlockServerFile_args : global::Thrift.Protocol.TBase {
            /// <summary>
            /// Local path of the file to unlock on the server. It is null until assigned.
            /// </summary>
            private string _LocalPath;
            /// <summary>
            /// Raised by the setter and checked by Write and ToString along with a non-null path.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.SyncService.unlockServerFile_args.Isset __isset;
            [global::System.SerializableAttribute()]
            public struct Isset {
                public bool localPath;
            }

            /// <summary>
            /// Every assignment raises the flag, including the one Read makes when it parses field
            /// 1.
            /// </summary>
            public string LocalPath {
                get {
                    return _LocalPath;
                }
                set {
                    __isset.localPath = true;
                    this._LocalPath = value;
                }
            }

            /// <summary>
            /// The constructor leaves the path unset, so a default instance writes only the Stop
            /// marker.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]

            public unlockServerFile_args() {
            }

            /// <summary>
            /// Reads field 1 as the path only when its type is String. Any mismatched or unknown
            /// field is consumed and ignored.
            /// </summary>
            public void Read (global::Thrift.Protocol.TProtocol iprot) {
                iprot.IncrementRecursionDepth();
                try
                {
                    global::Thrift.Protocol.TField field;
                    iprot.ReadStructBegin();
                    while (true)
                    {
                        field = iprot.ReadFieldBegin();
                        if (field.Type == global::Thrift.Protocol.TType.Stop) { 
                            break;
                        }
                        switch (field.ID)
                        {
                            case 1:
                                if (field.Type == global::Thrift.Protocol.TType.String) {
                                    // Replaces any earlier path, so the last occurrence of ID 1
                                    // wins.
                                    LocalPath = iprot.ReadString();
                                } else { 
                                    global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                }
                                break;
                            default: 
                                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                                break;
                        }
                        iprot.ReadFieldEnd();
                    }
                    iprot.ReadStructEnd();
                }
                finally
                {
                    iprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Writes the path under ID 1 when flagged and non-null, then the Stop marker. This is
            /// the same wire shape as lockServerFile_args with a different struct name.
            /// </summary>
            public void Write(global::Thrift.Protocol.TProtocol oprot) {
                oprot.IncrementRecursionDepth();
                try
                {
                    var struc = new global::Thrift.Protocol.TStruct("unlockServerFile_args");
                    oprot.WriteStructBegin(struc);
                    var field = new global::Thrift.Protocol.TField();
                    // An empty string passes this check and is written as a zero-length string.
                    if (LocalPath != null && __isset.localPath) {
                        field.Name = "localPath";
                        field.Type = global::Thrift.Protocol.TType.String;
                        field.ID = 1;
                        oprot.WriteFieldBegin(field);
                        oprot.WriteString(LocalPath);
                        oprot.WriteFieldEnd();
                    }
                    oprot.WriteFieldStop();
                    oprot.WriteStructEnd();
                }
                finally
                {
                    oprot.DecrementRecursionDepth();
                }
            }

            /// <summary>
            /// Returns "unlockServerFile_args(LocalPath: &lt;path&gt;)" when the path is flagged
            /// and non-null, otherwise "unlockServerFile_args()".
            /// </summary>
            public override string ToString() {
                var __sb = new global::System.Text.StringBuilder("unlockServerFile_args(");
                bool __first = true;
                if (LocalPath != null && __isset.localPath) {
                    if(!__first) { __sb.Append(", "); }
                    __first = false;
                    __sb.Append("LocalPath: ");
                    __sb.Append(LocalPath);
                }
                __sb.Append(")");
                return __sb.ToString();
            }
        }

        [global::System.SerializableAttribute()]

        public partial class unlockServerFile_result : global::Thrift.Protocol.TBase {
            /// <summary>
            /// Not-found error slot of the unlock reply, using the same ID 1 layout as the other
            /// result classes.
            /// </summary>
            private Sync.Desktop.Core.Thrift.Common.Gen.NotFoundException _NotFound;
            /// <summary>
            /// Failed-operation error slot of the unlock reply, with ID 2 in the shared layout.
            /// </summary>
            private Sync.Desktop.Core.Thrift.Common.Gen.OperationFailedException _OperationFailed;
            /// <summary>
            /// Records which error slots have been assigned. The flags stay false until a setter
            /// runs.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.SyncService.unlockServerFile_result.Isset __isset;
            [global::System.SerializableAttribute()]
            public struct Isset {
                public bool notFound;
                public bool operationFailed;
            }

            /// <summary>
            /// Assigning raises notFound, even when the value is null.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.NotFoundException NotFound {
                get {
                    return _NotFound;
                }
                set {
                    __isset.notFound = true;
                    this._NotFound = value;
                }
            }

            /// <summary>
            /// Assigning raises operationFailed, even when the value is null.
            /// </summary>
            public Sync.Desktop.Core.Thrift.Common.Gen.OperationFailedException OperationFailed {
                get {
                    return _OperationFailed;
                }
                set {
                    __isset.operationFailed = true;
                    this._OperationFailed = value;
                }
            }

            /// <summary>
            /// The constructor leaves both error slots null and both flags false.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]

            public unlockServerFile_result() {
            }

        }
    }
}
#pragma warning restore 1591
#pragma warning restore 1591
