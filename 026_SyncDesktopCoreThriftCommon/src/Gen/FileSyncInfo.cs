/*
 * Holds the sync state of one file: local and server paths, local and server version details, sync
 * status, permission, server lock, available actions, latest-version and coeditor data, and a
 * server revision number. It is read from and written to a Thrift protocol. Each property setter
 * also raises a flag in __isset. Read fills the object through those setters, so every field it
 * decodes is marked as present. Write and ToString then emit only fields whose flag is raised, and
 * for reference-typed fields only when the value is also non-null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Transport;

namespace Sync.Desktop.Core.Thrift.Common.Gen
{
  /// <summary>
  /// Each nested struct (FileVersionInfo, ServerFileLockInfo, ItemActions, CoeditorInfo) is read
  /// and written by calling its own Read or Write on the same protocol object.
  /// </summary>
  [Serializable]
  public class FileSyncInfo : TBase
  {
    /// <summary>
    /// Backing fields for the properties below. Assigning one of these directly skips the matching
    /// __isset flag, so Write and ToString would ignore the new value until the flag is raised.
    /// </summary>
    private string _localPath;
    private string _serverPath;
    private FileVersionInfo _localVersionInfo;
    private FileVersionInfo _serverVersionInfo;
    private FileSyncStatus _syncStatus;
    private PermissionLevel _permissionLevel;
    private ServerFileLockInfo _serverLockInfo;
    private ItemActions _availableActions;
    private bool _isLatestVersion;
    private List<CoeditorInfo> _coeditors;
    private bool _isMasterCoeditor;
    private long _itemServerVersionRevision;

    /// <summary>
    /// All flags start false, so a new instance writes an empty struct. Setting a flag back to
    /// false hides that field from Write and ToString but leaves its value in place.
    /// </summary>
    public Isset __isset;
    [Serializable]
    public struct Isset {
      public bool localPath;
      public bool serverPath;
      public bool localVersionInfo;
      public bool serverVersionInfo;
      public bool syncStatus;
      public bool permissionLevel;
      public bool serverLockInfo;
      public bool availableActions;
      public bool isLatestVersion;
      public bool coeditors;
      public bool isMasterCoeditor;
      public bool itemServerVersionRevision;
    }

    /// <summary>
    /// Like every setter here, this raises the flag even when the value is null. Write and ToString
    /// still skip a null path because they also test for null.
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

    public FileVersionInfo LocalVersionInfo
    {
      get
      {
        return _localVersionInfo;
      }
      set
      {
        __isset.localVersionInfo = true;
        this._localVersionInfo = value;
      }
    }

    public FileVersionInfo ServerVersionInfo
    {
      get
      {
        return _serverVersionInfo;
      }
      set
      {
        __isset.serverVersionInfo = true;
        this._serverVersionInfo = value;
      }
    }

    public FileSyncStatus SyncStatus
    {
      get
      {
        return _syncStatus;
      }
      set
      {
        __isset.syncStatus = true;
        this._syncStatus = value;
      }
    }

    public PermissionLevel PermissionLevel
    {
      get
      {
        return _permissionLevel;
      }
      set
      {
        __isset.permissionLevel = true;
        this._permissionLevel = value;
      }
    }

    public ServerFileLockInfo ServerLockInfo
    {
      get
      {
        return _serverLockInfo;
      }
      set
      {
        __isset.serverLockInfo = true;
        this._serverLockInfo = value;
      }
    }

    public ItemActions AvailableActions
    {
      get
      {
        return _availableActions;
      }
      set
      {
        __isset.availableActions = true;
        this._availableActions = value;
      }
    }

    /// <summary>
    /// Assigning false still raises the flag, so false is sent on the wire. If the flag is never
    /// raised, the field is left out entirely, and the reader cannot tell that apart from a
    /// default.
    /// </summary>
    public bool IsLatestVersion
    {
      get
      {
        return _isLatestVersion;
      }
      set
      {
        __isset.isLatestVersion = true;
        this._isLatestVersion = value;
      }
    }

    /// <summary>
    /// The list is stored by reference, so items the caller adds to it later also show up in Write.
    /// </summary>
    public List<CoeditorInfo> Coeditors
    {
      get
      {
        return _coeditors;
      }
      set
      {
        __isset.coeditors = true;
        this._coeditors = value;
      }
    }

    public bool IsMasterCoeditor
    {
      get
      {
        return _isMasterCoeditor;
      }
      set
      {
        __isset.isMasterCoeditor = true;
        this._isMasterCoeditor = value;
      }
    }

    public long ItemServerVersionRevision
    {
      get
      {
        return _itemServerVersionRevision;
      }
      set
      {
        __isset.itemServerVersionRevision = true;
        this._itemServerVersionRevision = value;
      }
    }


    /// <summary>
    /// Leaves every field at its default and every __isset flag false.
    /// </summary>
    public FileSyncInfo()
    {
    }

    /// <summary>
    /// Decodes fields in whatever order the protocol delivers them, until the Stop marker. A field
    /// whose ID and wire type both match is assigned through its setter. Any other field is skipped
    /// without changing this object.
    /// </summary>
    public void Read (TProtocol iprot)
    {
      // Nested structs call Read on the same protocol, so the depth counter grows by one per
      // level. The finally block lowers it again even if decoding throws.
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
          // The wire type is checked as well as the ID. For example, if ID 1 arrives as I32
          // instead of String, its value is skipped, and LocalPath and its flag stay as they were.
          switch (field.ID)
          {
            case 1:
              if (field.Type == TType.String) {
                LocalPath = iprot.ReadString();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == TType.String) {
                ServerPath = iprot.ReadString();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 3:
              if (field.Type == TType.Struct) {
                // A fresh instance is created before reading, so any earlier LocalVersionInfo is
                // replaced rather than merged.
                LocalVersionInfo = new FileVersionInfo();
                LocalVersionInfo.Read(iprot);
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 4:
              if (field.Type == TType.Struct) {
                ServerVersionInfo = new FileVersionInfo();
                ServerVersionInfo.Read(iprot);
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 5:
              if (field.Type == TType.I32) {
                // The cast accepts any 32-bit value, including numbers that match no named
                // FileSyncStatus member.
                SyncStatus = (FileSyncStatus)iprot.ReadI32();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 6:
              if (field.Type == TType.I32) {
                PermissionLevel = (PermissionLevel)iprot.ReadI32();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 7:
              if (field.Type == TType.Struct) {
                ServerLockInfo = new ServerFileLockInfo();
                ServerLockInfo.Read(iprot);
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 8:
              if (field.Type == TType.Struct) {
                AvailableActions = new ItemActions();
                AvailableActions.Read(iprot);
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 9:
              if (field.Type == TType.Bool) {
                IsLatestVersion = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 10:
              if (field.Type == TType.List) {
                {
                  // The old list is replaced. A list header with count 0 leaves an empty, non-null
                  // list with its flag raised, so Write sends it back as an empty list.
                  Coeditors = new List<CoeditorInfo>();
                  TList _list16 = iprot.ReadListBegin();
                  for( int _i17 = 0; _i17 < _list16.Count; ++_i17)
                  {
                    CoeditorInfo _elem18;
                    _elem18 = new CoeditorInfo();
                    // Each element is decoded as a CoeditorInfo struct, and items are added in
                    // wire order.
                    _elem18.Read(iprot);
                    Coeditors.Add(_elem18);
                  }
                  iprot.ReadListEnd();
                }
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 11:
              if (field.Type == TType.Bool) {
                IsMasterCoeditor = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 12:
              if (field.Type == TType.I64) {
                ItemServerVersionRevision = iprot.ReadI64();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            // Fields with IDs this class does not know are skipped, so input carrying extra fields
            // still reads.
            default: 
              TProtocolUtil.Skip(iprot, field.Type);
              break;
          }
          iprot.ReadFieldEnd();
        }
        // Fields missing from the input keep their earlier values and flags. Calling Read on a
        // reused instance can therefore mix old and new data.
        iprot.ReadStructEnd();
      }
      finally
      {
        iprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// Emits fields in ascending ID order, from 1 to 12, then a Stop marker.
    /// </summary>
    public void Write(TProtocol oprot) {
      oprot.IncrementRecursionDepth();
      try
      {
        TStruct struc = new TStruct("FileSyncInfo");
        oprot.WriteStructBegin(struc);
        // One TField is reused for every field. Name, Type and ID are all overwritten before each
        // WriteFieldBegin.
        TField field = new TField();
        // Reference-typed fields need both a non-null value and a raised flag. If either is
        // missing, ID 1 is left out of the output.
        if (LocalPath != null && __isset.localPath) {
          field.Name = "localPath";
          field.Type = TType.String;
          field.ID = 1;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(LocalPath);
          oprot.WriteFieldEnd();
        }
        if (ServerPath != null && __isset.serverPath) {
          field.Name = "serverPath";
          field.Type = TType.String;
          field.ID = 2;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(ServerPath);
          oprot.WriteFieldEnd();
        }
        if (LocalVersionInfo != null && __isset.localVersionInfo) {
          field.Name = "localVersionInfo";
          field.Type = TType.Struct;
          field.ID = 3;
          oprot.WriteFieldBegin(field);
          LocalVersionInfo.Write(oprot);
          oprot.WriteFieldEnd();
        }
        if (ServerVersionInfo != null && __isset.serverVersionInfo) {
          field.Name = "serverVersionInfo";
          field.Type = TType.Struct;
          field.ID = 4;
          oprot.WriteFieldBegin(field);
          ServerVersionInfo.Write(oprot);
          oprot.WriteFieldEnd();
        }
        // Enum and other value-type fields depend only on the flag. A raised flag writes the value
        // even when it is the default 0.
        if (__isset.syncStatus) {
          field.Name = "syncStatus";
          field.Type = TType.I32;
          field.ID = 5;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32((int)SyncStatus);
          oprot.WriteFieldEnd();
        }
        if (__isset.permissionLevel) {
          field.Name = "permissionLevel";
          field.Type = TType.I32;
          field.ID = 6;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32((int)PermissionLevel);
          oprot.WriteFieldEnd();
        }
        if (ServerLockInfo != null && __isset.serverLockInfo) {
          field.Name = "serverLockInfo";
          field.Type = TType.Struct;
          field.ID = 7;
          oprot.WriteFieldBegin(field);
          ServerLockInfo.Write(oprot);
          oprot.WriteFieldEnd();
        }
        if (AvailableActions != null && __isset.availableActions) {
          field.Name = "availableActions";
          field.Type = TType.Struct;
          field.ID = 8;
          oprot.WriteFieldBegin(field);
          AvailableActions.Write(oprot);
          oprot.WriteFieldEnd();
        }
        if (__isset.isLatestVersion) {
          field.Name = "isLatestVersion";
          field.Type = TType.Bool;
          field.ID = 9;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(IsLatestVersion);
          oprot.WriteFieldEnd();
        }
        if (Coeditors != null && __isset.coeditors) {
          field.Name = "coeditors";
          field.Type = TType.List;
          field.ID = 10;
          oprot.WriteFieldBegin(field);
          {
            // The list header declares Struct elements and the current Count. Each CoeditorInfo
            // then writes itself in list order.
            oprot.WriteListBegin(new TList(TType.Struct, Coeditors.Count));
            foreach (CoeditorInfo _iter19 in Coeditors)
            {
              _iter19.Write(oprot);
            }
            oprot.WriteListEnd();
          }
          oprot.WriteFieldEnd();
        }
        if (__isset.isMasterCoeditor) {
          field.Name = "isMasterCoeditor";
          field.Type = TType.Bool;
          field.ID = 11;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(IsMasterCoeditor);
          oprot.WriteFieldEnd();
        }
        if (__isset.itemServerVersionRevision) {
          field.Name = "itemServerVersionRevision";
          field.Type = TType.I64;
          field.ID = 12;
          oprot.WriteFieldBegin(field);
          oprot.WriteI64(ItemServerVersionRevision);
          oprot.WriteFieldEnd();
        }
        // Read's loop stops at this marker, so it has to come after the last field.
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
      finally
      {
        oprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// Lists only flagged fields, joined by ", ". For example, with only SyncStatus and
    /// IsLatestVersion set, the result is "FileSyncInfo(SyncStatus: &lt;name&gt;, IsLatestVersion:
    /// True)".
    /// </summary>
    public override string ToString() {
      StringBuilder __sb = new StringBuilder("FileSyncInfo(");
      bool __first = true;
      if (LocalPath != null && __isset.localPath) {
        // __first suppresses the separator before the first field that is actually printed,
        // whichever field that turns out to be.
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("LocalPath: ");
        __sb.Append(LocalPath);
      }
      if (ServerPath != null && __isset.serverPath) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("ServerPath: ");
        __sb.Append(ServerPath);
      }
      if (LocalVersionInfo != null && __isset.localVersionInfo) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("LocalVersionInfo: ");
        __sb.Append(LocalVersionInfo== null ? "<null>" : LocalVersionInfo.ToString());
      }
      if (ServerVersionInfo != null && __isset.serverVersionInfo) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("ServerVersionInfo: ");
        __sb.Append(ServerVersionInfo== null ? "<null>" : ServerVersionInfo.ToString());
      }
      if (__isset.syncStatus) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("SyncStatus: ");
        // The enum's name is printed, or its number if the value matches no named member.
        __sb.Append(SyncStatus);
      }
      if (__isset.permissionLevel) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("PermissionLevel: ");
        __sb.Append(PermissionLevel);
      }
      if (ServerLockInfo != null && __isset.serverLockInfo) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("ServerLockInfo: ");
        __sb.Append(ServerLockInfo== null ? "<null>" : ServerLockInfo.ToString());
      }
      if (AvailableActions != null && __isset.availableActions) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("AvailableActions: ");
        __sb.Append(AvailableActions== null ? "<null>" : AvailableActions.ToString());
      }
      if (__isset.isLatestVersion) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("IsLatestVersion: ");
        __sb.Append(IsLatestVersion);
      }
      if (Coeditors != null && __isset.coeditors) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Coeditors: ");
        __sb.Append(Coeditors);
      }
      if (__isset.isMasterCoeditor) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("IsMasterCoeditor: ");
        __sb.Append(IsMasterCoeditor);
      }
      if (__isset.itemServerVersionRevision) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("ItemServerVersionRevision: ");
        __sb.Append(ItemServerVersionRevision);
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
