/*
 * Holds the details of one stored file version and moves them to and from an Apache Thrift
 * protocol stream. Each property setter raises a matching flag in __isset. Read fills the record
 * through those setters, and Write and ToString emit only the fields whose flag is raised, so the
 * flags decide what travels and what is shown. Field IDs 1 to 6 and their wire types must stay
 * identical in Read and Write, or a peer will skip or misread values.
 */
#pragma warning disable 1591

using System;
using System.Text;
using Thrift.Protocol;

namespace Sync.Desktop.Core.Thrift.Common.Gen
{

  [Serializable]
  public class FileVersionInfo : TBase
  {
    /// <summary>
    /// Backing fields start at 0, false or null. A default value alone cannot tell an absent field
    /// from a received one; only __isset can.
    /// </summary>
    private string _fileHash;
    private int _versionNumber;
    private string _authorDisplayName;
    private bool _isAuthoredByCurrentUser;
    private long _modificationDate;
    private long _size;

    /// <summary>
    /// One flag per field, all false on a new instance. Any assignment through the property raises
    /// a flag, even of 0, false or null, and the class itself never lowers it.
    /// </summary>
    [Serializable]
    public struct Isset {
      public bool fileHash;
      public bool versionNumber;
      public bool authorDisplayName;
      public bool isAuthoredByCurrentUser;
      public bool modificationDate;
      public bool size;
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

    public int VersionNumber
    {
      get
      {
        return _versionNumber;
      }
      set
      {
        __isset.versionNumber = true;
        this._versionNumber = value;
      }
    }

    public string AuthorDisplayName
    {
      get
      {
        return _authorDisplayName;
      }
      set
      {
        __isset.authorDisplayName = true;
        this._authorDisplayName = value;
      }
    }

    public bool IsAuthoredByCurrentUser
    {
      get
      {
        return _isAuthoredByCurrentUser;
      }
      set
      {
        __isset.isAuthoredByCurrentUser = true;
        this._isAuthoredByCurrentUser = value;
      }
    }

    public long ModificationDate
    {
      get
      {
        return _modificationDate;
      }
      set
      {
        __isset.modificationDate = true;
        this._modificationDate = value;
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


    /// <summary>
    /// A public field rather than a property, so callers can lower a flag in place, such as
    /// record.__isset.size = false, to keep Size out of Write and ToString.
    /// </summary>
    public Isset __isset;


    public FileVersionInfo()
    {
    }

    /// <summary>
    /// Reads fields until a Stop marker, in any order. Unknown IDs, and known IDs with an
    /// unexpected wire type, are skipped and leave the property unset, so data from a peer with
    /// extra or differently typed fields still loads. Fields absent from the stream keep whatever
    /// value and flag the instance already had.
    /// </summary>
    public void Read (TProtocol iprot)
    {
      // The matching decrement in finally restores the depth even when a read throws, so a failure
      // here does not leave the protocol's nesting count raised.
      iprot.IncrementRecursionDepth();
      try
      {
        TField field;
        iprot.ReadStructBegin();
        while (true)
        {
          field = iprot.ReadFieldBegin();
          if (field.Type == TType.Stop) { 
            break;
          }
          switch (field.ID)
          {
            case 1:
              // Testing the wire type before ReadString keeps a mistyped value from being read as
              // text and throwing off the position in the stream.
              if (field.Type == TType.String) {
                FileHash = iprot.ReadString();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == TType.I32) {
                VersionNumber = iprot.ReadI32();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 3:
              if (field.Type == TType.String) {
                AuthorDisplayName = iprot.ReadString();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 4:
              if (field.Type == TType.Bool) {
                IsAuthoredByCurrentUser = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 5:
              if (field.Type == TType.I64) {
                ModificationDate = iprot.ReadI64();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 6:
              if (field.Type == TType.I64) {
                Size = iprot.ReadI64();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            default: 
              TProtocolUtil.Skip(iprot, field.Type);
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
    /// Writes each set field as a header with name, type and ID, followed by its value. It then
    /// writes a Stop marker that ends Read's loop on the other side. One TField is reused for every
    /// header.
    /// </summary>
    public void Write(TProtocol oprot) {
      oprot.IncrementRecursionDepth();
      try
      {
        TStruct struc = new TStruct("FileVersionInfo");
        oprot.WriteStructBegin(struc);
        TField field = new TField();
        // Strings need both a raised flag and a non-null value, so setting FileHash to null marks
        // it as set but still keeps it off the wire. Value-type fields need only the flag.
        if (FileHash != null && __isset.fileHash) {
          field.Name = "fileHash";
          field.Type = TType.String;
          field.ID = 1;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(FileHash);
          oprot.WriteFieldEnd();
        }
        if (__isset.versionNumber) {
          field.Name = "versionNumber";
          field.Type = TType.I32;
          field.ID = 2;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32(VersionNumber);
          oprot.WriteFieldEnd();
        }
        if (AuthorDisplayName != null && __isset.authorDisplayName) {
          field.Name = "authorDisplayName";
          field.Type = TType.String;
          field.ID = 3;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(AuthorDisplayName);
          oprot.WriteFieldEnd();
        }
        if (__isset.isAuthoredByCurrentUser) {
          field.Name = "isAuthoredByCurrentUser";
          field.Type = TType.Bool;
          field.ID = 4;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(IsAuthoredByCurrentUser);
          oprot.WriteFieldEnd();
        }
        if (__isset.modificationDate) {
          field.Name = "modificationDate";
          field.Type = TType.I64;
          field.ID = 5;
          oprot.WriteFieldBegin(field);
          oprot.WriteI64(ModificationDate);
          oprot.WriteFieldEnd();
        }
        if (__isset.size) {
          field.Name = "size";
          field.Type = TType.I64;
          field.ID = 6;
          oprot.WriteFieldBegin(field);
          oprot.WriteI64(Size);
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
    /// Lists set fields in ID order, separated by commas. For example, with only VersionNumber 3
    /// and Size 10 set it returns "FileVersionInfo(VersionNumber: 3, Size: 10)", and with none set
    /// it returns "FileVersionInfo()".
    /// </summary>
    public override string ToString() {
      var __sb = new StringBuilder("FileVersionInfo(");
      // Stays true until the first field is appended, so the separator goes only between fields.
      bool __first = true;
      if (FileHash != null && __isset.fileHash) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("FileHash: ");
        __sb.Append(FileHash);
      }
      if (__isset.versionNumber) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("VersionNumber: ");
        __sb.Append(VersionNumber);
      }
      if (AuthorDisplayName != null && __isset.authorDisplayName) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("AuthorDisplayName: ");
        __sb.Append(AuthorDisplayName);
      }
      if (__isset.isAuthoredByCurrentUser) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("IsAuthoredByCurrentUser: ");
        __sb.Append(IsAuthoredByCurrentUser);
      }
      if (__isset.modificationDate) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("ModificationDate: ");
        __sb.Append(ModificationDate);
      }
      if (__isset.size) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Size: ");
        __sb.Append(Size);
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
