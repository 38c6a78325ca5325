/*
 * Carries eleven yes-or-no permissions for one item and moves them to and from an Apache Thrift
 * protocol stream. Each property setter raises its own flag in __isset. Read fills the record
 * through those setters, while Write and ToString emit only flagged fields. A permission that was
 * sent as false and one that was never sent both read back as false from the property, and only
 * __isset tells them apart. IDs 1 to 11, all of wire type Bool, must match between Read and Write.
 */
#pragma warning disable 1591

using System;
using System.Text;
using Thrift.Protocol;

namespace Sync.Desktop.Core.Thrift.Common.Gen
{

  [Serializable]
  public class ItemActions : TBase
  {
    /// <summary>
    /// All start false. Whether a false was received or never set is held only in the matching
    /// __isset flag.
    /// </summary>
    private bool _canOpenItemPage;
    private bool _canShareInternally;
    private bool _canManageInternalShare;
    private bool _canShareExternally;
    private bool _canStopInternalSharing;
    private bool _canLeaveInternalShare;
    private bool _canLock;
    private bool _canUnlock;
    private bool _canShowVersions;
    private bool _canShowComments;
    private bool _canRequestUnlock;

    /// <summary>
    /// Flags all start false on a new instance. Any assignment through a property raises one, even
    /// of false, and nothing in the class lowers it again.
    /// </summary>
    [Serializable]
    public struct Isset {
      public bool canOpenItemPage;
      public bool canShareInternally;
      public bool canManageInternalShare;
      public bool canShareExternally;
      public bool canStopInternalSharing;
      public bool canLeaveInternalShare;
      public bool canLock;
      public bool canUnlock;
      public bool canShowVersions;
      public bool canShowComments;
      public bool canRequestUnlock;
    }

    public bool CanOpenItemPage
    {
      get
      {
        return _canOpenItemPage;
      }
      set
      {
        // Setting false still raises the flag, so Write will send an explicit false rather than
        // omit the field.
        __isset.canOpenItemPage = true;
        this._canOpenItemPage = value;
      }
    }

    public bool CanShareInternally
    {
      get
      {
        return _canShareInternally;
      }
      set
      {
        __isset.canShareInternally = true;
        this._canShareInternally = value;
      }
    }

    public bool CanManageInternalShare
    {
      get
      {
        return _canManageInternalShare;
      }
      set
      {
        __isset.canManageInternalShare = true;
        this._canManageInternalShare = value;
      }
    }

    public bool CanShareExternally
    {
      get
      {
        return _canShareExternally;
      }
      set
      {
        __isset.canShareExternally = true;
        this._canShareExternally = value;
      }
    }

    public bool CanStopInternalSharing
    {
      get
      {
        return _canStopInternalSharing;
      }
      set
      {
        __isset.canStopInternalSharing = true;
        this._canStopInternalSharing = value;
      }
    }

    public bool CanLeaveInternalShare
    {
      get
      {
        return _canLeaveInternalShare;
      }
      set
      {
        __isset.canLeaveInternalShare = true;
        this._canLeaveInternalShare = value;
      }
    }

    public bool CanLock
    {
      get
      {
        return _canLock;
      }
      set
      {
        __isset.canLock = true;
        this._canLock = value;
      }
    }

    public bool CanUnlock
    {
      get
      {
        return _canUnlock;
      }
      set
      {
        __isset.canUnlock = true;
        this._canUnlock = value;
      }
    }

    public bool CanShowVersions
    {
      get
      {
        return _canShowVersions;
      }
      set
      {
        __isset.canShowVersions = true;
        this._canShowVersions = value;
      }
    }

    public bool CanShowComments
    {
      get
      {
        return _canShowComments;
      }
      set
      {
        __isset.canShowComments = true;
        this._canShowComments = value;
      }
    }

    public bool CanRequestUnlock
    {
      get
      {
        return _canRequestUnlock;
      }
      set
      {
        __isset.canRequestUnlock = true;
        this._canRequestUnlock = value;
      }
    }


    /// <summary>
    /// Exposed as a field, so a caller can lower a flag in place, such as actions.__isset.canLock =
    /// false, to drop that permission from Write and ToString while the stored value stays.
    /// </summary>
    public Isset __isset;


    /// <summary>
    /// A new instance has no flags raised, so writing it straight away produces an empty struct
    /// holding only a Stop marker.
    /// </summary>
    public ItemActions()
    {
    }

    /// <summary>
    /// Reads field headers until a Stop marker and accepts them in any order. Each recognised ID
    /// with wire type Bool goes through its setter, so the flag rises with the value. An unknown
    /// ID, or a known ID with another wire type, is skipped and leaves that permission and its flag
    /// unchanged, so input from a peer with extra or retyped fields still loads.
    /// </summary>
    public void Read (TProtocol iprot)
    {
      // Paired with the decrement in finally, so the protocol's depth count returns to its prior
      // value even when reading throws partway.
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
          // For example, a field with ID 7 and type Bool sets CanLock, while ID 7 with type I32 is
          // skipped and CanLock keeps its prior value and flag.
          switch (field.ID)
          {
            case 1:
              // Checking the wire type before ReadBool keeps a mistyped field from being read as a
              // bool and throwing off the position in the stream.
              if (field.Type == TType.Bool) {
                CanOpenItemPage = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == TType.Bool) {
                CanShareInternally = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 3:
              if (field.Type == TType.Bool) {
                CanManageInternalShare = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 4:
              if (field.Type == TType.Bool) {
                CanShareExternally = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 5:
              if (field.Type == TType.Bool) {
                CanStopInternalSharing = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 6:
              if (field.Type == TType.Bool) {
                CanLeaveInternalShare = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 7:
              if (field.Type == TType.Bool) {
                CanLock = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 8:
              if (field.Type == TType.Bool) {
                CanUnlock = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 9:
              if (field.Type == TType.Bool) {
                CanShowVersions = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 10:
              if (field.Type == TType.Bool) {
                CanShowComments = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 11:
              if (field.Type == TType.Bool) {
                CanRequestUnlock = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            // IDs outside 1 to 11 land here. Skip consumes their values so the next header is read
            // from the right position.
            default: 
              TProtocolUtil.Skip(iprot, field.Type);
              break;
          }
          // Closes every field, skipped ones included, so each ReadFieldBegin has its matching end
          // call.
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
    /// Emits a header and value for each permission whose flag is raised, in ID order 1 to 11, then
    /// a Stop marker that ends the reader's loop. Unflagged permissions are absent from the stream,
    /// not written as false.
    /// </summary>
    public void Write(TProtocol oprot) {
      oprot.IncrementRecursionDepth();
      try
      {
        TStruct struc = new TStruct("ItemActions");
        oprot.WriteStructBegin(struc);
        // One TField is reused. Each block overwrites Name, Type and ID before WriteFieldBegin, so
        // every block must set all three.
        TField field = new TField();
        // Only the flag is tested; the stored value, true or false, is written as it is.
        if (__isset.canOpenItemPage) {
          field.Name = "canOpenItemPage";
          field.Type = TType.Bool;
          field.ID = 1;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(CanOpenItemPage);
          oprot.WriteFieldEnd();
        }
        if (__isset.canShareInternally) {
          field.Name = "canShareInternally";
          field.Type = TType.Bool;
          field.ID = 2;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(CanShareInternally);
          oprot.WriteFieldEnd();
        }
        if (__isset.canManageInternalShare) {
          field.Name = "canManageInternalShare";
          field.Type = TType.Bool;
          field.ID = 3;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(CanManageInternalShare);
          oprot.WriteFieldEnd();
        }
        if (__isset.canShareExternally) {
          field.Name = "canShareExternally";
          field.Type = TType.Bool;
          field.ID = 4;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(CanShareExternally);
          oprot.WriteFieldEnd();
        }
        if (__isset.canStopInternalSharing) {
          field.Name = "canStopInternalSharing";
          field.Type = TType.Bool;
          field.ID = 5;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(CanStopInternalSharing);
          oprot.WriteFieldEnd();
        }
        if (__isset.canLeaveInternalShare) {
          field.Name = "canLeaveInternalShare";
          field.Type = TType.Bool;
          field.ID = 6;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(CanLeaveInternalShare);
          oprot.WriteFieldEnd();
        }
        if (__isset.canLock) {
          field.Name = "canLock";
          field.Type = TType.Bool;
          field.ID = 7;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(CanLock);
          oprot.WriteFieldEnd();
        }
        if (__isset.canUnlock) {
          field.Name = "canUnlock";
          field.Type = TType.Bool;
          field.ID = 8;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(CanUnlock);
          oprot.WriteFieldEnd();
        }
        if (__isset.canShowVersions) {
          field.Name = "canShowVersions";
          field.Type = TType.Bool;
          field.ID = 9;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(CanShowVersions);
          oprot.WriteFieldEnd();
        }
        if (__isset.canShowComments) {
          field.Name = "canShowComments";
          field.Type = TType.Bool;
          field.ID = 10;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(CanShowComments);
          oprot.WriteFieldEnd();
        }
        if (__isset.canRequestUnlock) {
          field.Name = "canRequestUnlock";
          field.Type = TType.Bool;
          field.ID = 11;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(CanRequestUnlock);
          oprot.WriteFieldEnd();
        }
        // This marker is what ends the reader's field loop, so it must follow the last field even
        // when nothing else was written.
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
      finally
      {
        oprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// Lists flagged permissions in ID order with their values. For example, with CanLock set to
    /// true and CanUnlock set to false it returns "ItemActions(CanLock: True, CanUnlock: False)",
    /// and with no flags it returns "ItemActions()".
    /// </summary>
    public override string ToString() {
      var __sb = new StringBuilder("ItemActions(");
      // True until the first permission is appended, so ", " is added only between entries, never
      // before the first.
      bool __first = true;
      if (__isset.canOpenItemPage) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("CanOpenItemPage: ");
        // StringBuilder.Append(bool) writes True or False, capitalised.
        __sb.Append(CanOpenItemPage);
      }
      if (__isset.canShareInternally) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("CanShareInternally: ");
        __sb.Append(CanShareInternally);
      }
      if (__isset.canManageInternalShare) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("CanManageInternalShare: ");
        __sb.Append(CanManageInternalShare);
      }
      if (__isset.canShareExternally) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("CanShareExternally: ");
        __sb.Append(CanShareExternally);
      }
      if (__isset.canStopInternalSharing) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("CanStopInternalSharing: ");
        __sb.Append(CanStopInternalSharing);
      }
      if (__isset.canLeaveInternalShare) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("CanLeaveInternalShare: ");
        __sb.Append(CanLeaveInternalShare);
      }
      if (__isset.canLock) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("CanLock: ");
        __sb.Append(CanLock);
      }
      if (__isset.canUnlock) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("CanUnlock: ");
        __sb.Append(CanUnlock);
      }
      if (__isset.canShowVersions) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("CanShowVersions: ");
        __sb.Append(CanShowVersions);
      }
      if (__isset.canShowComments) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("CanShowComments: ");
        __sb.Append(CanShowComments);
      }
      if (__isset.canRequestUnlock) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("CanRequestUnlock: ");
        __sb.Append(CanRequestUnlock);
      }
      // The closing parenthesis is appended even when no permission is flagged.
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
