using System;
using System.Text;
using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Transport;

namespace Sync.Desktop.Core.Thrift.Common.Gen
{
  /// <summary>
  /// A structure used to represent information about a ShellItem.
  /// </summary>
  #if !SILVERLIGHT
  [Serializable]
  #endif
  public class ShellItemInfo : TBase
  {
    private ShellItemSyncIconType _syncIconType;
    private ShellItemShareIconType _shareIconType;
    private PermissionLevel _permissionLevel;
    private ServerFileLockInfo _serverLockInfo;
    private ItemActions _availableActions;
    private bool _isIgnored;

    public ShellItemSyncIconType SyncIconType
    {
      get
      {
        return _syncIconType;
      }
      set
      {
        __isset.syncIconType = true;
        this._syncIconType = value;
      }
    }

    public ShellItemShareIconType ShareIconType
    {
      get
      {
        return _shareIconType;
      }
      set
      {
        __isset.shareIconType = true;
        this._shareIconType = value;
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

    public bool IsIgnored
    {
      get
      {
        return _isIgnored;
      }
      set
      {
        __isset.isIgnored = true;
        this._isIgnored = value;
      }
    }


    public Isset __isset;
    [global::System.Serializable]
    public struct Isset {
      public bool syncIconType;
      public bool shareIconType;
      public bool permissionLevel;
      public bool serverLockInfo;
      public bool availableActions;
      public bool isIgnored;
    }

    public ShellItemInfo() {
    }

    public void Read (TProtocol iprot)
    {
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
              if (field.Type == TType.I32) {
                SyncIconType = (ShellItemSyncIconType)iprot.ReadI32();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == TType.I32) {
                ShareIconType = (ShellItemShareIconType)iprot.ReadI32();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 3:
              if (field.Type == TType.I32) {
                PermissionLevel = (PermissionLevel)iprot.ReadI32();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 4:
              if (field.Type == TType.Struct) {
                ServerLockInfo = new ServerFileLockInfo();
                ServerLockInfo.Read(iprot);
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 5:
              if (field.Type == TType.Struct) {
                AvailableActions = new ItemActions();
                AvailableActions.Read(iprot);
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 6:
              if (field.Type == TType.Bool) {
                IsIgnored = iprot.ReadBool();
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

    public void Write(TProtocol oprot) {
      oprot.IncrementRecursionDepth();
      try
      {
        TStruct struc = new TStruct("ShellItemInfo");
        oprot.WriteStructBegin(struc);
        TField field = new TField();
        if (__isset.syncIconType) {
          field.Name = "syncIconType";
          field.Type = TType.I32;
          field.ID = 1;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32((int)SyncIconType);
          oprot.WriteFieldEnd();
        }
        if (__isset.shareIconType) {
          field.Name = "shareIconType";
          field.Type = TType.I32;
          field.ID = 2;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32((int)ShareIconType);
          oprot.WriteFieldEnd();
        }
        if (__isset.permissionLevel) {
          field.Name = "permissionLevel";
          field.Type = TType.I32;
          field.ID = 3;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32((int)PermissionLevel);
          oprot.WriteFieldEnd();
        }
        if (ServerLockInfo != null && __isset.serverLockInfo) {
          field.Name = "serverLockInfo";
          field.Type = TType.Struct;
          field.ID = 4;
          oprot.WriteFieldBegin(field);
          ServerLockInfo.Write(oprot);
          oprot.WriteFieldEnd();
        }
        if (AvailableActions != null && __isset.availableActions) {
          field.Name = "availableActions";
          field.Type = TType.Struct;
          field.ID = 5;
          oprot.WriteFieldBegin(field);
          AvailableActions.Write(oprot);
          oprot.WriteFieldEnd();
        }
        if (__isset.isIgnored) {
          field.Name = "isIgnored";
          field.Type = TType.Bool;
          field.ID = 6;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(IsIgnored);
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

    public override string ToString() {
      StringBuilder __sb = new StringBuilder("ShellItemInfo(");
      bool __first = true;
      if (__isset.syncIconType) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("SyncIconType: ");
        __sb.Append(SyncIconType);
      }
      if (__isset.shareIconType) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("ShareIconType: ");
        __sb.Append(ShareIconType);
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
      if (__isset.isIgnored) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("IsIgnored: ");
        __sb.Append(IsIgnored);
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
