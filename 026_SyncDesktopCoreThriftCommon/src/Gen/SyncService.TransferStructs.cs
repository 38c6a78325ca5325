#pragma warning disable 1591

namespace Sync.Desktop.Core.Thrift.Common.Gen
{
  public partial class SyncService
  {
    public partial class getItemSharingState_result : global::Thrift.Protocol.TBase
    {

      #region Isset
      /// <summary>
      /// One flag per field of the sharing-state result; Write picks the single field it sends from
      /// these flags, and ToString lists every flagged field.
      /// </summary>
      [global::System.Serializable]
      public struct Isset {
        /// <summary>
        /// Write sends Success on this flag alone, with no null check, unlike the two exception
        /// fields below.
        /// </summary>
        public bool success;
        /// <summary>
        /// An exception field goes out only when its flag is set and its object is non-null.
        /// </summary>
        public bool notFound;
        public bool operationFailed;
      }
      #endregion

      /// <summary>
      /// Reads fields until the Stop marker, matching each by field ID: 0 is the sharing state as
      /// an i32, and 1 and 2 are exception structs read in place. A known ID that arrives with a
      /// different wire type is skipped, and so is any unknown ID, so the properties keep their
      /// earlier values in those cases.
      /// </summary>
      public void Read (global::Thrift.Protocol.TProtocol iprot)
      {
        // Counts this struct against the protocol's nesting limit; the finally block undoes the
        // count even when a read throws, so the counter stays balanced for the next message.
        iprot.IncrementRecursionDepth();
        try
        {
          // One field header is reused across loop passes; only its Type and ID are inspected.
          global::Thrift.Protocol.TField field;
          iprot.ReadStructBegin();
          // Fields are accepted in any order; a field ID seen twice simply overwrites the value
          // read first.
          while (true)
          {
            field = iprot.ReadFieldBegin();
            // The Stop type is the only way out of the loop; a stream that ends before it fails
            // inside ReadFieldBegin instead.
            if (field.Type == global::Thrift.Protocol.TType.Stop) { 
              break;
            }
            switch (field.ID)
            {
              case 0:
                if (field.Type == global::Thrift.Protocol.TType.I32) {
                  // The i32 from the wire is converted by a cast to SharingState; no check on the
                  // number is made here.
                  Success = (SharingState)iprot.ReadI32();
                } else { 
                  // A field 0 of any type other than i32 is consumed and dropped, leaving Success
                  // and its flag as they were.
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 1:
                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                  // A fresh exception object is made before reading, so any earlier NotFound is
                  // replaced rather than merged.
                  NotFound = new NotFoundException();
                  NotFound.Read(iprot);
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 2:
                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                  OperationFailed = new OperationFailedException();
                  OperationFailed.Read(iprot);
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              // IDs this struct does not define are skipped whole, which keeps the stream aligned
              // at the next field header.
              default: 
                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                break;
            }
            // Each field is closed before the next header is read, keeping the protocol's read
            // state in step.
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
      /// Emits at most one field: the first set flag in the order success, notFound,
      /// operationFailed decides which, and later flags are not checked even when that field turns
      /// out null. For example, with success unset and both exception flags set, only NotFound goes
      /// out. A Stop marker always ends the list, so a result with no flags set is written as an
      /// empty struct.
      /// </summary>
      public void Write(global::Thrift.Protocol.TProtocol oprot) {
        oprot.IncrementRecursionDepth();
        try
        {
          var struc = new global::Thrift.Protocol.TStruct("getItemSharingState_result");
          oprot.WriteStructBegin(struc);
          // One TField is reused for whichever field is written; Name, Type and ID are filled in
          // just before WriteFieldBegin.
          var field = new global::Thrift.Protocol.TField();

          // Success is always ID 0, and a reader like the Read above matches on that ID, not on
          // the name.
          if (this.__isset.success) {
            field.Name = "Success";
            field.Type = global::Thrift.Protocol.TType.I32;
            field.ID = 0;

            oprot.WriteFieldBegin(field);
            // The value is sent as its int form, the same i32 that Read casts back.
            oprot.WriteI32((int)Success);
            oprot.WriteFieldEnd();
          } else if (this.__isset.notFound) {
            // A set flag with a null object writes no field here, and operationFailed is not tried
            // as a fallback.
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

          // The Stop marker ends the field list; Read's loop exits on it.
          oprot.WriteFieldStop();
          oprot.WriteStructEnd();
        }
        finally
        {
          oprot.DecrementRecursionDepth();
        }
      }

      /// <summary>
      /// Builds one line of text such as getItemSharingState_result(Success: X), listing flagged
      /// fields in ID order with comma separators. Unlike Write, it shows every flagged field, not
      /// just the first one.
      /// </summary>
      public override string ToString() {
        var text = new global::System.Text.StringBuilder("getItemSharingState_result(");
        // isFirst keeps the separator off whichever field is listed first.
        bool isFirst = true;
        if (this.__isset.success) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("Success: ");
          // Success is appended through its own ToString, with no null test.
          text.Append(Success);
        }
        if ((NotFound != null) && this.__isset.notFound) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("NotFound: ");
          text.Append((NotFound == null ? "<null>" : NotFound.ToString()));
        }
        if ((OperationFailed != null) && this.__isset.operationFailed) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("OperationFailed: ");
          text.Append((OperationFailed == null ? "<null>" : OperationFailed.ToString()));
        }
        text.Append(")");
        return text.ToString();
      }
    }

    [global::System.Serializable]
    public partial class beginDownloadFileVersion_args : global::Thrift.Protocol.TBase
    {
      /// <summary>
      /// Backing fields for the properties below; they reach the wire only through the __isset
      /// flags that the setters raise.
      /// </summary>
      private string _localPath;
      /// <summary>
      /// Size defaults to 0, so only __isset.size tells an unset size from a zero one.
      /// </summary>
      private long _size;
      private string _fileHash;

      /// <summary>
      /// __isset is a public field, so its flags can be set or cleared directly; doing so changes
      /// what Write sends without touching the stored values.
      /// </summary>
      public SyncService.beginDownloadFileVersion_args.Isset __isset;
      #region Isset
      [global::System.Serializable]
      public struct Isset {
        public bool localPath;
        public bool size;
        public bool fileHash;
      }
      #endregion

      /// <summary>
      /// Assigning even null raises the flag; Write and ToString still leave a null path out
      /// because they test both the flag and the value.
      /// </summary>
      public string LocalPath
      {
        get
        {
          return _localPath;
        }
        set
        {
          // The flag is raised before the value is stored, and nothing here ever clears it again.
          __isset.localPath = true;
          this._localPath = value;
        }
      }

      /// <summary>
      /// Setting Size to 0 still raises the flag, so Write sends an explicit 0.
      /// </summary>
      public long Size
      {
        get
        {
          return _size;
        }
        set
        {
          __isset.size = true;
          this._size = value;
        }
      }

      /// <summary>
      /// Like LocalPath, a null hash is flagged but never written.
      /// </summary>
      public string FileHash
      {
        get
        {
          return _fileHash;
        }
        set
        {
          __isset.fileHash = true;
          this._fileHash = value;
        }
      }

      /// <summary>
      /// IDs 1 to 3 map to localPath, size and fileHash. Each value goes through its property
      /// setter, so anything read from the wire has its __isset flag raised, and Write on the same
      /// object would send it back out.
      /// </summary>
      public void Read (global::Thrift.Protocol.TProtocol iprot)
      {
        iprot.IncrementRecursionDepth();
        try
        {
          global::Thrift.Protocol.TField field;
          iprot.ReadStructBegin();
          while (true)
          {
            // Reads the next field header; its Type decides both whether to stop and how to parse
            // or skip the body.
            field = iprot.ReadFieldBegin();
            if (field.Type == global::Thrift.Protocol.TType.Stop) { 
              break;
            }
            switch (field.ID)
            {
              case 1:
                if (field.Type == global::Thrift.Protocol.TType.String) {
                  LocalPath = iprot.ReadString();
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 2:
                // Size must arrive as an i64; a size sent as an i32 is skipped, and Size keeps its
                // previous value and flag.
                if (field.Type == global::Thrift.Protocol.TType.I64) {
                  Size = iprot.ReadI64();
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 3:
                if (field.Type == global::Thrift.Protocol.TType.String) {
                  FileHash = iprot.ReadString();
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
          // Closes the struct only after the Stop marker has been consumed.
          iprot.ReadStructEnd();
        }
        finally
        {
          iprot.DecrementRecursionDepth();
        }
      }

      /// <summary>
      /// Writes each field independently in ID order, unlike the result structs, which send only
      /// one. String fields need both a set flag and a non-null value; size needs only its flag.
      /// For example, LocalPath = "a.txt" with Size never assigned writes field 1 and then Stop, so
      /// a reader sees no size at all, not a zero.
      /// </summary>
      public void Write(global::Thrift.Protocol.TProtocol oprot) {
        oprot.IncrementRecursionDepth();
        try
        {
          var struc = new global::Thrift.Protocol.TStruct("beginDownloadFileVersion_args");
          oprot.WriteStructBegin(struc);
          var field = new global::Thrift.Protocol.TField();
          // A flagged but null path is left out entirely rather than sent as an empty string.
          if (LocalPath != null && __isset.localPath) {
            field.Name = "localPath";
            field.Type = global::Thrift.Protocol.TType.String;
            field.ID = 1;
            oprot.WriteFieldBegin(field);
            oprot.WriteString(LocalPath);
            oprot.WriteFieldEnd();
          }
          // No null test here: a long always holds a value, so the flag alone decides.
          if (__isset.size) {
            field.Name = "size";
            field.Type = global::Thrift.Protocol.TType.I64;
            field.ID = 2;
            oprot.WriteFieldBegin(field);
            oprot.WriteI64(Size);
            oprot.WriteFieldEnd();
          }
          if (FileHash != null && __isset.fileHash) {
            field.Name = "fileHash";
            field.Type = global::Thrift.Protocol.TType.String;
            field.ID = 3;
            oprot.WriteFieldBegin(field);
            oprot.WriteString(FileHash);
            oprot.WriteFieldEnd();
          }
          // Stop is written even when no field was, giving an empty but well-formed struct.
          oprot.WriteFieldStop();
          oprot.WriteStructEnd();
        }
        finally
        {
          oprot.DecrementRecursionDepth();
        }
      }

      /// <summary>
      /// Applies the same inclusion tests as Write, so the text shows exactly what would be sent;
      /// strings are appended raw, without quotes.
      /// </summary>
      public override string ToString() {
        var text = new global::System.Text.StringBuilder("beginDownloadFileVersion_args(");
        bool isFirst = true;
        if (LocalPath != null && __isset.localPath) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("LocalPath: ");
          text.Append(LocalPath);
        }
        if (__isset.size) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("Size: ");
          // A long appended to the builder appears as its decimal digits.
          text.Append(Size);
        }
        if (FileHash != null && __isset.fileHash) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("FileHash: ");
          text.Append(FileHash);
        }
        text.Append(")");
        return text.ToString();
      }
    }


    [global::System.Serializable]
    public partial class beginDownloadFileVersion_result : global::Thrift.Protocol.TBase
    {
      /// <summary>
      /// Holds the returned transfer description on success; the next two fields hold the declared
      /// exceptions. Each setter raises its flag, but Write sends only one of them.
      /// </summary>
      private FileTransferInfo _success;
      private NotFoundException _notFound;
      private OperationFailedException _operationFailed;

      /// <summary>
      /// These flags decide Write's single field; when more than one is set, only the first in the
      /// order success, notFound, operationFailed reaches the wire.
      /// </summary>
      public SyncService.beginDownloadFileVersion_result.Isset __isset;
      #region Isset
      [global::System.Serializable]
      public struct Isset {
        public bool success;
        public bool notFound;
        public bool operationFailed;
      }
      #endregion

      /// <summary>
      /// Setting Success, even to null, raises __isset.success, which then keeps both exception
      /// fields from being written.
      /// </summary>
      public FileTransferInfo Success
      {
        get
        {
          return _success;
        }
        set
        {
          __isset.success = true;
          this._success = value;
        }
      }

      public NotFoundException NotFound
      {
        get
        {
          return _notFound;
        }
        set
        {
          __isset.notFound = true;
          this._notFound = value;
        }
      }

      public OperationFailedException OperationFailed
      {
        get
        {
          return _operationFailed;
        }
        set
        {
          __isset.operationFailed = true;
          this._operationFailed = value;
        }
      }

      /// <summary>
      /// Field 0 is a FileTransferInfo struct read through its own Read, and IDs 1 and 2 are the
      /// two exceptions. A struct holding several of these fields is accepted and keeps them all,
      /// even though Write would send only one.
      /// </summary>
      public void Read (global::Thrift.Protocol.TProtocol iprot)
      {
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
              case 0:
                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                  // Success is assigned before Read fills it, so its flag is already up if the
                  // nested read throws partway.
                  Success = new FileTransferInfo();
                  Success.Read(iprot);
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 1:
                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                  // Each exception is read into a new object, so nothing carries over from a
                  // previous Read on this instance.
                  NotFound = new NotFoundException();
                  NotFound.Read(iprot);
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 2:
                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                  OperationFailed = new OperationFailedException();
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
      /// Follows the same one-field rule as the sharing-state result, but here Success is a struct,
      /// so it too is skipped when null under a set flag.
      /// </summary>
      public void Write(global::Thrift.Protocol.TProtocol oprot) {
        oprot.IncrementRecursionDepth();
        try
        {
          var struc = new global::Thrift.Protocol.TStruct("beginDownloadFileVersion_result");
          oprot.WriteStructBegin(struc);
          var field = new global::Thrift.Protocol.TField();

          // A flagged Success wins even over exceptions that are also flagged; see the property
          // setter above.
          if (this.__isset.success) {
            if (Success != null) {
              field.Name = "Success";
              field.Type = global::Thrift.Protocol.TType.Struct;
              field.ID = 0;

              oprot.WriteFieldBegin(field);
              // The nested struct writes its own fields and Stop marker between this field's begin
              // and end.
              Success.Write(oprot);
              oprot.WriteFieldEnd();
            }
          } else if (this.__isset.notFound) {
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

          // Stop is written after whichever branch ran, including the case where none wrote
          // anything.
          oprot.WriteFieldStop();
          oprot.WriteStructEnd();
        }
        finally
        {
          oprot.DecrementRecursionDepth();
        }
      }

      /// <summary>
      /// Lists every flagged non-null field, so a result read with several fields shows them all,
      /// while Write would send only the first.
      /// </summary>
      public override string ToString() {
        var text = new global::System.Text.StringBuilder("beginDownloadFileVersion_result(");
        bool isFirst = true;
        if ((Success != null) && this.__isset.success) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("Success: ");
          // The nested struct's own ToString supplies the inner text.
          text.Append((Success == null ? "<null>" : Success.ToString()));
        }
        if ((NotFound != null) && this.__isset.notFound) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("NotFound: ");
          text.Append((NotFound == null ? "<null>" : NotFound.ToString()));
        }
        if ((OperationFailed != null) && this.__isset.operationFailed) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("OperationFailed: ");
          text.Append((OperationFailed == null ? "<null>" : OperationFailed.ToString()));
        }
        text.Append(")");
        return text.ToString();
      }
    }

    [global::System.Serializable]
    public partial class getFileTransferInfo_args : global::Thrift.Protocol.TBase
    {
      /// <summary>
      /// The call's only input, sent as field 1.
      /// </summary>
      private string _transferID;

      /// <summary>
      /// A single flag; while it is clear, Write sends an empty struct.
      /// </summary>
      public SyncService.getFileTransferInfo_args.Isset __isset;
      #region Isset
      [global::System.Serializable]
      public struct Isset {
        public bool transferID;
      }
      #endregion

      public string TransferID
      {
        get
        {
          return _transferID;
        }
        set
        {
          // The flag is raised by any assignment, including null.
          __isset.transferID = true;
          this._transferID = value;
        }
      }

      /// <summary>
      /// Only ID 1 as a string is taken, and everything else is skipped. A stream holding just the
      /// Stop marker leaves TransferID null and its flag clear.
      /// </summary>
      public void Read (global::Thrift.Protocol.TProtocol iprot)
      {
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
                  // A later field 1 in the same stream overwrites this value.
                  TransferID = iprot.ReadString();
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

      public void Write(global::Thrift.Protocol.TProtocol oprot) {
        oprot.IncrementRecursionDepth();
        try
        {
          var struc = new global::Thrift.Protocol.TStruct("getFileTransferInfo_args");
          oprot.WriteStructBegin(struc);
          var field = new global::Thrift.Protocol.TField();
          // Both tests must hold; a TransferID set to null sends no field, so the far side sees
          // the argument as absent.
          if (TransferID != null && __isset.transferID) {
            field.Name = "transferID";
            field.Type = global::Thrift.Protocol.TType.String;
            field.ID = 1;
            oprot.WriteFieldBegin(field);
            oprot.WriteString(TransferID);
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
      /// Yields getFileTransferInfo_args() when the ID is absent or null.
      /// </summary>
      public override string ToString() {
        var text = new global::System.Text.StringBuilder("getFileTransferInfo_args(");
        bool isFirst = true;
        if (TransferID != null && __isset.transferID) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("TransferID: ");
          text.Append(TransferID);
        }
        text.Append(")");
        return text.ToString();
      }
    }


    [global::System.Serializable]
    public partial class getFileTransferInfo_result : global::Thrift.Protocol.TBase
    {
      /// <summary>
      /// Same shape as the begin-download result: a FileTransferInfo on success or one of two
      /// exceptions.
      /// </summary>
      private FileTransferInfo _success;
      private NotFoundException _notFound;
      private OperationFailedException _operationFailed;

      /// <summary>
      /// Flags that choose the single field Write sends, checked in the order success, notFound,
      /// operationFailed.
      /// </summary>
      public SyncService.getFileTransferInfo_result.Isset __isset;
      #region Isset
      [global::System.Serializable]
      public struct Isset {
        public bool success;
        public bool notFound;
        public bool operationFailed;
      }
      #endregion

      public FileTransferInfo Success
      {
        get
        {
          return _success;
        }
        set
        {
          // Raising this flag before storing the value means Write prefers Success even when it is
          // null.
          __isset.success = true;
          this._success = value;
        }
      }

      public NotFoundException NotFound
      {
        get
        {
          return _notFound;
        }
        set
        {
          __isset.notFound = true;
          this._notFound = value;
        }
      }

      public OperationFailedException OperationFailed
      {
        get
        {
          return _operationFailed;
        }
        set
        {
          __isset.operationFailed = true;
          this._operationFailed = value;
        }
      }

      /// <summary>
      /// Uses the same ID layout as the begin-download result: 0 for the transfer info, 1 and 2 for
      /// the exceptions, and anything else skipped.
      /// </summary>
      public void Read (global::Thrift.Protocol.TProtocol iprot)
      {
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
              case 0:
                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                  // A new FileTransferInfo is made on each field 0, so a repeated field replaces
                  // the earlier object.
                  Success = new FileTransferInfo();
                  Success.Read(iprot);
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 1:
                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                  NotFound = new NotFoundException();
                  NotFound.Read(iprot);
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 2:
                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                  OperationFailed = new OperationFailedException();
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
      /// Sends only one field, chosen by the first set flag. For example, with success and notFound
      /// both flagged, only Success goes out; if Success is null, the struct holds just the Stop
      /// marker.
      /// </summary>
      public void Write(global::Thrift.Protocol.TProtocol oprot) {
        oprot.IncrementRecursionDepth();
        try
        {
          var struc = new global::Thrift.Protocol.TStruct("getFileTransferInfo_result");
          oprot.WriteStructBegin(struc);
          var field = new global::Thrift.Protocol.TField();

          if (this.__isset.success) {
            if (Success != null) {
              field.Name = "Success";
              field.Type = global::Thrift.Protocol.TType.Struct;
              field.ID = 0;

              oprot.WriteFieldBegin(field);
              Success.Write(oprot);
              oprot.WriteFieldEnd();
            }
          } else if (this.__isset.notFound) {
            if (NotFound != null) {
              field.Name = "NotFound";
              field.Type = global::Thrift.Protocol.TType.Struct;
              field.ID = 1;

              oprot.WriteFieldBegin(field);
              NotFound.Write(oprot);
              oprot.WriteFieldEnd();
            }
          } else if (this.__isset.operationFailed) {
            // Reached only when neither success nor notFound is flagged.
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
      /// Lists every flagged, non-null field in ID order, so the text can show more fields than
      /// Write would send.
      /// </summary>
      public override string ToString() {
        var text = new global::System.Text.StringBuilder("getFileTransferInfo_result(");
        bool isFirst = true;
        if ((Success != null) && this.__isset.success) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("Success: ");
          text.Append((Success == null ? "<null>" : Success.ToString()));
        }
        if ((NotFound != null) && this.__isset.notFound) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("NotFound: ");
          text.Append((NotFound == null ? "<null>" : NotFound.ToString()));
        }
        if ((OperationFailed != null) && this.__isset.operationFailed) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("OperationFailed: ");
          text.Append((OperationFailed == null ? "<null>" : OperationFailed.ToString()));
        }
        text.Append(")");
        return text.ToString();
      }
    }

    [global::System.Serializable]
    public partial class createServerFolderForMailMessageAttachments_args : global::Thrift.Protocol.TBase
    {
      /// <summary>
      /// The mail subject is the call's only input, sent as field 1.
      /// </summary>
      private string _subject;

      public SyncService.createServerFolderForMailMessageAttachments_args.Isset __isset;
      #region Isset
      [global::System.Serializable]
      public struct Isset {
        public bool subject;
      }
      #endregion

      /// <summary>
      /// Assigning null flags the subject, but Write then omits it.
      /// </summary>
      public string Subject
      {
        get
        {
          return _subject;
        }
        set
        {
          __isset.subject = true;
          this._subject = value;
        }
      }

      /// <summary>
      /// Takes only a string under ID 1; a subject sent as any other type is skipped, and Subject
      /// keeps its earlier value.
      /// </summary>
      public void Read (global::Thrift.Protocol.TProtocol iprot)
      {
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
                  Subject = iprot.ReadString();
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

      public void Write(global::Thrift.Protocol.TProtocol oprot) {
        oprot.IncrementRecursionDepth();
        try
        {
          var struc = new global::Thrift.Protocol.TStruct("createServerFolderForMailMessageAttachments_args");
          oprot.WriteStructBegin(struc);
          var field = new global::Thrift.Protocol.TField();
          // Skips the field when it is unflagged or null, so the request can be an empty struct.
          if (Subject != null && __isset.subject) {
            field.Name = "subject";
            field.Type = global::Thrift.Protocol.TType.String;
            field.ID = 1;
            oprot.WriteFieldBegin(field);
            oprot.WriteString(Subject);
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
      /// The subject is appended raw, so any commas or parentheses in it appear unescaped in the
      /// text.
      /// </summary>
      public override string ToString() {
        var text = new global::System.Text.StringBuilder("createServerFolderForMailMessageAttachments_args(");
        bool isFirst = true;
        if (Subject != null && __isset.subject) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("Subject: ");
          text.Append(Subject);
        }
        text.Append(")");
        return text.ToString();
      }
    }


    [global::System.Serializable]
    public partial class createServerFolderForMailMessageAttachments_result : global::Thrift.Protocol.TBase
    {
      /// <summary>
      /// On success the call returns a string, carried in field 0. The only declared exception sits
      /// at ID 1, so this result has no NotFound case.
      /// </summary>
      private string _success;
      private OperationFailedException _operationFailed;

      public SyncService.createServerFolderForMailMessageAttachments_result.Isset __isset;
      #region Isset
      /// <summary>
      /// Two flags; Write checks success first and looks at operationFailed only when success is
      /// clear.
      /// </summary>
      [global::System.Serializable]
      public struct Isset {
        public bool success;
        public bool operationFailed;
      }
      #endregion

      public string Success
      {
        get
        {
          return _success;
        }
        set
        {
          // Assigning Success, even null, blocks OperationFailed from being written.
          __isset.success = true;
          this._success = value;
        }
      }

      public OperationFailedException OperationFailed
      {
        get
        {
          return _operationFailed;
        }
        set
        {
          __isset.operationFailed = true;
          this._operationFailed = value;
        }
      }

      /// <summary>
      /// Field 0 here is a string read with ReadString, not a struct; a struct arriving under ID 0
      /// is skipped, and Success stays unset.
      /// </summary>
      public void Read (global::Thrift.Protocol.TProtocol iprot)
      {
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
              case 0:
                if (field.Type == global::Thrift.Protocol.TType.String) {
                  Success = iprot.ReadString();
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 1:
                if (field.Type == global::Thrift.Protocol.TType.Struct) {
                  // The exception sits at ID 1 here, not 2 as in the other results, because this
                  // call has no NotFound case.
                  OperationFailed = new OperationFailedException();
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

      public void Write(global::Thrift.Protocol.TProtocol oprot) {
        oprot.IncrementRecursionDepth();
        try
        {
          var struc = new global::Thrift.Protocol.TStruct("createServerFolderForMailMessageAttachments_result");
          oprot.WriteStructBegin(struc);
          var field = new global::Thrift.Protocol.TField();

          // Success is a string but still follows the result rule: it is sent only when flagged
          // and non-null, and its flag keeps OperationFailed from being sent.
          if (this.__isset.success) {
            if (Success != null) {
              field.Name = "Success";
              field.Type = global::Thrift.Protocol.TType.String;
              field.ID = 0;

              oprot.WriteFieldBegin(field);
              oprot.WriteString(Success);
              oprot.WriteFieldEnd();
            }
          } else if (this.__isset.operationFailed) {
            // Only reached when success is unflagged; a null exception here leaves the struct
            // empty apart from Stop.
            if (OperationFailed != null) {
              field.Name = "OperationFailed";
              field.Type = global::Thrift.Protocol.TType.Struct;
              field.ID = 1;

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
      /// Success is appended as raw text; the exception goes through its own ToString.
      /// </summary>
      public override string ToString() {
        var text = new global::System.Text.StringBuilder("createServerFolderForMailMessageAttachments_result(");
        bool isFirst = true;
        if ((Success != null) && this.__isset.success) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("Success: ");
          text.Append(Success);
        }
        if ((OperationFailed != null) && this.__isset.operationFailed) {
          if(!isFirst) { text.Append(", "); }
          isFirst = false;
          text.Append("OperationFailed: ");
          text.Append((OperationFailed == null ? "<null>" : OperationFailed.ToString()));
        }
        text.Append(")");
        return text.ToString();
      }
    }

    [global::System.Serializable]
    public partial class beginUploadMailAttachment_args : global::Thrift.Protocol.TBase
    {
      /// <summary>
      /// Five inputs for an attachment upload; each setter flags its field, and Read fills them
      /// through those setters.
      /// </summary>
      private string _localPath;
      private string _serverPath;
      /// <summary>
      /// Size and LastModifiedDate are longs, so their flags alone record whether a value was
      /// given, including an explicit 0.
      /// </summary>
      private long _size;
      private string _fileHash;
      private long _lastModifiedDate;

      /// <summary>
      /// One flag per input, raised by the property setters below and never cleared by them.
      /// </summary>
      public SyncService.beginUploadMailAttachment_args.Isset __isset;
      #region Isset
      [global::System.Serializable]
      public struct Isset {
        public bool localPath;
        public bool serverPath;
        public bool size;
        public bool fileHash;
        public bool lastModifiedDate;
      }
      #endregion

      /// <summary>
      /// Null is accepted and flagged like any other value.
      /// </summary>
      public string LocalPath
      {
        get
        {
          return _localPath;
        }
        set
        {
          __isset.localPath = true;
          this._localPath = value;
        }
      }

      /// <summary>
      /// Declared second, but carried on the wire as field 6.
      /// </summary>
      public string ServerPath
      {
        get
        {
          return _serverPath;
        }
        set
        {
          __isset.serverPath = true;
          this._serverPath = value;
        }
      }

      public long Size
      {
        get
        {
          return _size;
        }
        set
        {
          __isset.size = true;
          this._size = value;
        }
      }

      public string FileHash
      {
        get
        {
          return _fileHash;
        }
        set
        {
          __isset.fileHash = true;
          this._fileHash = value;
        }
      }

      /// <summary>
      /// Stored as a plain long; this struct does no date conversion.
      /// </summary>
      public long LastModifiedDate
      {
        get
        {
          return _lastModifiedDate;
        }
        set
        {
          __isset.lastModifiedDate = true;
          this._lastModifiedDate = value;
        }
      }

      /// <summary>
      /// Field IDs are not consecutive: localPath is 1, size 3, fileHash 4, lastModifiedDate 5 and
      /// serverPath 6, and the switch matches by ID, not by position. A field with ID 2 has no case
      /// and is skipped like any unknown ID.
      /// </summary>
      public void Read (global::Thrift.Protocol.TProtocol iprot)
      {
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
                  LocalPath = iprot.ReadString();
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              // Case order in the switch does not matter; only the ID picks the branch, so
              // serverPath reads correctly wherever it appears in the stream.
              case 6:
                if (field.Type == global::Thrift.Protocol.TType.String) {
                  ServerPath = iprot.ReadString();
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 3:
                // The size must come as an i64; any other type is skipped, and Size stays
                // unflagged if it was never set.
                if (field.Type == global::Thrift.Protocol.TType.I64) {
                  Size = iprot.ReadI64();
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 4:
                if (field.Type == global::Thrift.Protocol.TType.String) {
                  FileHash = iprot.ReadString();
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 5:
                // Read as a raw i64 and stored unchanged, setting its flag through the property.
                if (field.Type == global::Thrift.Protocol.TType.I64) {
                  LastModifiedDate = iprot.ReadI64();
                } else { 
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              default: 
                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
                break;
            }
            // Every branch, including the skips, ends the field here before the next header is
            // read.
            iprot.ReadFieldEnd();
          }
          iprot.ReadStructEnd();
        }
        finally
        {
          iprot.DecrementRecursionDepth();
        }
      }
    }
  }
}
