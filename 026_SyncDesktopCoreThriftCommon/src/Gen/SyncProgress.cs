using System;
using System.Text;
using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Transport;

namespace Sync.Desktop.Core.Thrift.Common.Gen
{
  #if !SILVERLIGHT
  [Serializable]
  #endif
  public class SyncProgress : TBase
  {
    private FileTransferProgress _download;
    private FileTransferProgress _upload;

    public FileTransferProgress Download
    {
      get
      {
        return _download;
      }
      set
      {
        __isset.download = true;
        this._download = value;
      }
    }

    public FileTransferProgress Upload
    {
      get
      {
        return _upload;
      }
      set
      {
        __isset.upload = true;
        this._upload = value;
      }
    }


    public Isset __isset;
    [global::System.Serializable]
    public struct Isset {
      public bool download;
      public bool upload;
    }

    public SyncProgress() {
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
              if (field.Type == TType.Struct) {
                Download = new FileTransferProgress();
                Download.Read(iprot);
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == TType.Struct) {
                Upload = new FileTransferProgress();
                Upload.Read(iprot);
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
        TStruct struc = new TStruct("SyncProgress");
        oprot.WriteStructBegin(struc);
        TField field = new TField();
        if (Download != null && __isset.download) {
          field.Name = "download";
          field.Type = TType.Struct;
          field.ID = 1;
          oprot.WriteFieldBegin(field);
          Download.Write(oprot);
          oprot.WriteFieldEnd();
        }
        if (Upload != null && __isset.upload) {
          field.Name = "upload";
          field.Type = TType.Struct;
          field.ID = 2;
          oprot.WriteFieldBegin(field);
          Upload.Write(oprot);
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
      StringBuilder __sb = new StringBuilder("SyncProgress(");
      bool __first = true;
      if (Download != null && __isset.download) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Download: ");
        __sb.Append(Download== null ? "<null>" : Download.ToString());
      }
      if (Upload != null && __isset.upload) {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Upload: ");
        __sb.Append(Upload== null ? "<null>" : Upload.ToString());
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
