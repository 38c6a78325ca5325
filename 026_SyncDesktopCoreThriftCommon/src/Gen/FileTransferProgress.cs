/*
 * Carries transfer progress figures over a Thrift protocol: remaining bytes, files and time, speed
 * and rounded speed, whether a transfer is needed, the transfer type, and overhead. Every field is
 * a value type. Setters raise the matching __isset flag. Read assigns through those setters, and
 * Write and ToString emit exactly the fields whose flag is raised. The flag, not the value,
 * decides whether a field is present.
 */
using System;
using System.Text;
using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Transport;

namespace Sync.Desktop.Core.Thrift.Common.Gen
{
  /// <summary>
  /// Unlike FileSyncInfo, there are no nested structs or lists, so Read and Write never recurse
  /// into other types.
  /// </summary>
  [Serializable]
  public class FileTransferProgress : TBase
  {
    /// <summary>
    /// Backing fields. Writing to these directly bypasses the __isset flags that Write relies on.
    /// </summary>
    private long _remainingBytes;
    private long _remainingFiles;
    private int _speed;
    private int _roundedSpeed;
    private bool _isTransferNeeded;
    private long _remainingTime;
    private FileTransferType _transferType;
    private long _transferOverhead;

    /// <summary>
    /// All flags start false, so an untouched instance serializes to an empty struct.
    /// </summary>
    public Isset __isset;
    [Serializable]
    public struct Isset {
      public bool remainingBytes;
      public bool remainingFiles;
      public bool speed;
      public bool roundedSpeed;
      public bool isTransferNeeded;
      public bool remainingTime;
      public bool transferType;
      public bool transferOverhead;
    }

    /// <summary>
    /// Every setter here raises its flag on any value, including 0 or negative numbers.
    /// </summary>
    public long RemainingBytes
    {
      get
      {
        return _remainingBytes;
      }
      set
      {
        __isset.remainingBytes = true;
        this._remainingBytes = value;
      }
    }

    public long RemainingFiles
    {
      get
      {
        return _remainingFiles;
      }
      set
      {
        __isset.remainingFiles = true;
        this._remainingFiles = value;
      }
    }

    public int Speed
    {
      get
      {
        return _speed;
      }
      set
      {
        __isset.speed = true;
        this._speed = value;
      }
    }

    public int RoundedSpeed
    {
      get
      {
        return _roundedSpeed;
      }
      set
      {
        __isset.roundedSpeed = true;
        this._roundedSpeed = value;
      }
    }

    /// <summary>
    /// Setting false raises the flag, so false is written. Leaving the property unset omits the
    /// field instead.
    /// </summary>
    public bool IsTransferNeeded
    {
      get
      {
        return _isTransferNeeded;
      }
      set
      {
        __isset.isTransferNeeded = true;
        this._isTransferNeeded = value;
      }
    }

    public long RemainingTime
    {
      get
      {
        return _remainingTime;
      }
      set
      {
        __isset.remainingTime = true;
        this._remainingTime = value;
      }
    }

    public FileTransferType TransferType
    {
      get
      {
        return _transferType;
      }
      set
      {
        __isset.transferType = true;
        this._transferType = value;
      }
    }

    public long TransferOverhead
    {
      get
      {
        return _transferOverhead;
      }
      set
      {
        __isset.transferOverhead = true;
        this._transferOverhead = value;
      }
    }


    /// <summary>
    /// Leaves all values at 0 or false and all flags false.
    /// </summary>
    public FileTransferProgress()
    {
    }

    /// <summary>
    /// Reads fields until the Stop marker. Fields whose ID and wire type match are assigned through
    /// their setters, and everything else is skipped.
    /// </summary>
    public void Read (TProtocol iprot)
    {
      // The finally block restores the recursion depth even if decoding throws partway through.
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
          // A known ID with the wrong wire type is skipped. For example, ID 3 sent as I64 leaves
          // Speed and its flag unchanged.
          switch (field.ID)
          {
            case 1:
              if (field.Type == TType.I64) {
                RemainingBytes = iprot.ReadI64();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == TType.I64) {
                RemainingFiles = iprot.ReadI64();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 3:
              if (field.Type == TType.I32) {
                Speed = iprot.ReadI32();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 4:
              if (field.Type == TType.I32) {
                RoundedSpeed = iprot.ReadI32();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 5:
              if (field.Type == TType.Bool) {
                IsTransferNeeded = iprot.ReadBool();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 6:
              if (field.Type == TType.I64) {
                RemainingTime = iprot.ReadI64();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 7:
              if (field.Type == TType.I32) {
                // Any 32-bit value is accepted and cast, even one that matches no named
                // FileTransferType member.
                TransferType = (FileTransferType)iprot.ReadI32();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 8:
              if (field.Type == TType.I64) {
                TransferOverhead = iprot.ReadI64();
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            // Unknown IDs are skipped, so input with extra fields still decodes.
            default: 
              TProtocolUtil.Skip(iprot, field.Type);
              break;
          }
          iprot.ReadFieldEnd();
        }
        // Fields absent from the input keep their previous values and flags on a reused instance.
        iprot.ReadStructEnd();
      }
      finally
      {
        iprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// Writes flagged fields in ID order, from 1 to 8, then the Stop marker that ends Read's loop.
    /// </summary>
    public void Write(TProtocol oprot) {
      oprot.IncrementRecursionDepth();
      try
      {
        TStruct struc = new TStruct("FileTransferProgress");
        oprot.WriteStructBegin(struc);
        TField field = new TField();
        // There is no null check because every field is a value type. For example, RemainingBytes
        // explicitly set to 0 is written, while a never-assigned RemainingBytes is left out.
        if (__isset.remainingBytes) {
          field.Name = "remainingBytes";
          field.Type = TType.I64;
          field.ID = 1;
          oprot.WriteFieldBegin(field);
          oprot.WriteI64(RemainingBytes);
          oprot.WriteFieldEnd();
        }
        if (__isset.remainingFiles) {
          field.Name = "remainingFiles";
          field.Type = TType.I64;
          field.ID = 2;
          oprot.WriteFieldBegin(field);
          oprot.WriteI64(RemainingFiles);
          oprot.WriteFieldEnd();
        }
        if (__isset.speed) {
          field.Name = "speed";
          field.Type = TType.I32;
          field.ID = 3;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32(Speed);
          oprot.WriteFieldEnd();
        }
        if (__isset.roundedSpeed) {
          field.Name = "roundedSpeed";
          field.Type = TType.I32;
          field.ID = 4;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32(RoundedSpeed);
          oprot.WriteFieldEnd();
        }
        if (__isset.isTransferNeeded) {
          field.Name = "isTransferNeeded";
          field.Type = TType.Bool;
          field.ID = 5;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(IsTransferNeeded);
          oprot.WriteFieldEnd();
        }
        if (__isset.remainingTime) {
          field.Name = "remainingTime";
          field.Type = TType.I64;
          field.ID = 6;
          oprot.WriteFieldBegin(field);
          oprot.WriteI64(RemainingTime);
          oprot.WriteFieldEnd();
        }
        if (__isset.transferType) {
          field.Name = "transferType";
          field.Type = TType.I32;
          field.ID = 7;
          oprot.WriteFieldBegin(field);
          // The enum is sent as its underlying 32-bit integer, matching the I32 cast in Read.
          oprot.WriteI32((int)TransferType);
          oprot.WriteFieldEnd();
        }
        if (__isset.transferOverhead) {
          field.Name = "transferOverhead";
          field.Type = TType.I64;
          field.ID = 8;
          oprot.WriteFieldBegin(field);
          oprot.WriteI64(TransferOverhead);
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
    /// Prints flagged fields in ID order. For example, with only RemainingBytes = 1024 and Speed =
    /// 50 set, the result is "FileTransferProgress(RemainingBytes: 1024, Speed: 50)".
    /// </summary>
    public override string ToString() {
      StringBuilder __sb = new StringBuilder("FileTransferProgress(");
      bool __first = true;
      if (__isset.remainingBytes) {
        // __first keeps a leading ", " off whichever flagged field happens to be printed first.
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("RemainingBytes: ");
        __sb.Append(RemainingBytes);
      }
      if (__isset.remainingFiles) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("RemainingFiles: ");
        __sb.Append(RemainingFiles);
      }
      if (__isset.speed) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Speed: ");
        __sb.Append(Speed);
      }
      if (__isset.roundedSpeed) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("RoundedSpeed: ");
        __sb.Append(RoundedSpeed);
      }
      if (__isset.isTransferNeeded) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("IsTransferNeeded: ");
        __sb.Append(IsTransferNeeded);
      }
      if (__isset.remainingTime) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("RemainingTime: ");
        __sb.Append(RemainingTime);
      }
      if (__isset.transferType) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("TransferType: ");
        __sb.Append(TransferType);
      }
      if (__isset.transferOverhead) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("TransferOverhead: ");
        __sb.Append(TransferOverhead);
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
