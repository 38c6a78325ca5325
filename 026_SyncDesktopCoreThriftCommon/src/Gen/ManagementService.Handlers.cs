using System;
using System.Text;
using Thrift.Protocol;

namespace Sync.Desktop.Core.Thrift.Common.Gen
{
public partial class ManagementService {
  public partial class Processor : global::Thrift.TProcessor {

    public void getCurrentClientInfo_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      getCurrentClientInfo_args args = new getCurrentClientInfo_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      getCurrentClientInfo_result result = new getCurrentClientInfo_result();
      try {
        try {
          result.Success = iface_.getCurrentClientInfo();
        } catch (OperationFailedException operationFailed) {
          result.OperationFailed = operationFailed;
        }
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getCurrentClientInfo", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getCurrentClientInfo", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void getCurrentUserInfo_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      getCurrentUserInfo_args args = new getCurrentUserInfo_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      getCurrentUserInfo_result result = new getCurrentUserInfo_result();
      try {
        try {
          result.Success = iface_.getCurrentUserInfo();
        } catch (CurrentUserInfoNotLoadedException currentUserInfoNotLoaded) {
          result.CurrentUserInfoNotLoaded = currentUserInfoNotLoaded;
        }
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getCurrentUserInfo", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getCurrentUserInfo", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void beginCreateAndSendDiagnosticReport_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      beginCreateAndSendDiagnosticReport_args args = new beginCreateAndSendDiagnosticReport_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      beginCreateAndSendDiagnosticReport_result result = new beginCreateAndSendDiagnosticReport_result();
      try {
        result.Success = iface_.beginCreateAndSendDiagnosticReport();
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("beginCreateAndSendDiagnosticReport", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("beginCreateAndSendDiagnosticReport", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void beginCreateDiagnosticReportWithoutSending_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      beginCreateDiagnosticReportWithoutSending_args args = new beginCreateDiagnosticReportWithoutSending_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      beginCreateDiagnosticReportWithoutSending_result result = new beginCreateDiagnosticReportWithoutSending_result();
      try {
        result.Success = iface_.beginCreateDiagnosticReportWithoutSending();
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("beginCreateDiagnosticReportWithoutSending", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("beginCreateDiagnosticReportWithoutSending", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void getDiagnosticReportInfo_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      getDiagnosticReportInfo_args args = new getDiagnosticReportInfo_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      getDiagnosticReportInfo_result result = new getDiagnosticReportInfo_result();
      try {
        result.Success = iface_.getDiagnosticReportInfo(args.Id);
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getDiagnosticReportInfo", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getDiagnosticReportInfo", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void saveCurrentIssuesReportToFile_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      saveCurrentIssuesReportToFile_args args = new saveCurrentIssuesReportToFile_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      saveCurrentIssuesReportToFile_result result = new saveCurrentIssuesReportToFile_result();
      try {
        result.Success = iface_.saveCurrentIssuesReportToFile();
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("saveCurrentIssuesReportToFile", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("saveCurrentIssuesReportToFile", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void getSyncIssueList_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      getSyncIssueList_args args = new getSyncIssueList_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      getSyncIssueList_result result = new getSyncIssueList_result();
      try {
        result.Success = iface_.getSyncIssueList();
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getSyncIssueList", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getSyncIssueList", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void reportSyncIssueWithoutAffectedItem_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      reportSyncIssueWithoutAffectedItem_args args = new reportSyncIssueWithoutAffectedItem_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      reportSyncIssueWithoutAffectedItem_result result = new reportSyncIssueWithoutAffectedItem_result();
      try {
        iface_.reportSyncIssueWithoutAffectedItem(args.Type);
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("reportSyncIssueWithoutAffectedItem", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("reportSyncIssueWithoutAffectedItem", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void reportSyncIssueWithoutAffectedItemFixed_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      reportSyncIssueWithoutAffectedItemFixed_args args = new reportSyncIssueWithoutAffectedItemFixed_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      reportSyncIssueWithoutAffectedItemFixed_result result = new reportSyncIssueWithoutAffectedItemFixed_result();
      try {
        iface_.reportSyncIssueWithoutAffectedItemFixed(args.Type);
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("reportSyncIssueWithoutAffectedItemFixed", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("reportSyncIssueWithoutAffectedItemFixed", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void setMaxSafeItemsCount_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      setMaxSafeItemsCount_args args = new setMaxSafeItemsCount_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      setMaxSafeItemsCount_result result = new setMaxSafeItemsCount_result();
      try {
        iface_.setMaxSafeItemsCount(args.Value);
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setMaxSafeItemsCount", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setMaxSafeItemsCount", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void getApplicationVersion_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      getApplicationVersion_args args = new getApplicationVersion_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      getApplicationVersion_result result = new getApplicationVersion_result();
      try {
        result.Success = iface_.getApplicationVersion();
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getApplicationVersion", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getApplicationVersion", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void setUpdateServiceUrlAndReportInfo_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      setUpdateServiceUrlAndReportInfo_args args = new setUpdateServiceUrlAndReportInfo_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      setUpdateServiceUrlAndReportInfo_result result = new setUpdateServiceUrlAndReportInfo_result();
      try {
        iface_.setUpdateServiceUrlAndReportInfo(args.UpdateServiceUrl);
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setUpdateServiceUrlAndReportInfo", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setUpdateServiceUrlAndReportInfo", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void getDiagnosicServiceBaseUrl_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      getDiagnosicServiceBaseUrl_args args = new getDiagnosicServiceBaseUrl_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      getDiagnosicServiceBaseUrl_result result = new getDiagnosicServiceBaseUrl_result();
      try {
        result.Success = iface_.getDiagnosicServiceBaseUrl();
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getDiagnosicServiceBaseUrl", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getDiagnosicServiceBaseUrl", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void setSpeedLimits_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      setSpeedLimits_args args = new setSpeedLimits_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      setSpeedLimits_result result = new setSpeedLimits_result();
      try {
        iface_.setSpeedLimits(args.SpeedLimits);
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setSpeedLimits", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setSpeedLimits", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void getSpeedLimits_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      getSpeedLimits_args args = new getSpeedLimits_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      getSpeedLimits_result result = new getSpeedLimits_result();
      try {
        result.Success = iface_.getSpeedLimits();
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getSpeedLimits", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getSpeedLimits", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void getCurrentAccessToken_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      getCurrentAccessToken_args args = new getCurrentAccessToken_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      getCurrentAccessToken_result result = new getCurrentAccessToken_result();
      try {
        result.Success = iface_.getCurrentAccessToken();
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getCurrentAccessToken", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getCurrentAccessToken", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void getReadWeblinkPolicy_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      getReadWeblinkPolicy_args args = new getReadWeblinkPolicy_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      getReadWeblinkPolicy_result result = new getReadWeblinkPolicy_result();
      try {
        result.Success = iface_.getReadWeblinkPolicy();
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getReadWeblinkPolicy", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getReadWeblinkPolicy", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void enableDesktopPlugin_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      enableDesktopPlugin_args args = new enableDesktopPlugin_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      enableDesktopPlugin_result result = new enableDesktopPlugin_result();
      try {
        try {
          iface_.enableDesktopPlugin(args.DesktopPluginType);
        } catch (OperationFailedException operationFailed) {
          result.OperationFailed = operationFailed;
        }
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("enableDesktopPlugin", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("enableDesktopPlugin", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void disableDesktopPlugin_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      disableDesktopPlugin_args args = new disableDesktopPlugin_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      disableDesktopPlugin_result result = new disableDesktopPlugin_result();
      try {
        try {
          iface_.disableDesktopPlugin(args.DesktopPluginType);
        } catch (OperationFailedException operationFailed) {
          result.OperationFailed = operationFailed;
        }
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("disableDesktopPlugin", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("disableDesktopPlugin", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    public void getDesktopPluginStatus_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
      getDesktopPluginStatus_args args = new getDesktopPluginStatus_args();
      args.Read(iprot);
      iprot.ReadMessageEnd();
      getDesktopPluginStatus_result result = new getDesktopPluginStatus_result();
      try {
        try {
          result.Success = iface_.getDesktopPluginStatus(args.DesktopPluginType);
        } catch (OperationFailedException operationFailed) {
          result.OperationFailed = operationFailed;
        }
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getDesktopPluginStatus", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
        result.Write(oprot);
      } catch (global::Thrift.Transport.TTransportException) {
        throw;
      } catch (Exception ex) {
        Console.Error.WriteLine("Error occurred in processor:");
        Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getDesktopPluginStatus", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

  }


  #if !SILVERLIGHT
  [Serializable]
  #endif
  public class getState_args : TBase, global::Thrift.Protocol.TAbstractBase
  {

    public getState_args() {
    }

    public void Read (global::Thrift.Protocol.TProtocol iprot)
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

    public void Write(global::Thrift.Protocol.TProtocol oprot) {
      oprot.IncrementRecursionDepth();
      try
      {
        TStruct struc = new TStruct("getState_args");
        oprot.WriteStructBegin(struc);
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
      finally
      {
        oprot.DecrementRecursionDepth();
      }
    }

    public override string ToString() {
      StringBuilder __sb = new StringBuilder("getState_args(");
      __sb.Append(")");
      return __sb.ToString();
    }

  }


  #if !SILVERLIGHT
  [Serializable]
  #endif
  public partial class getState_result : TBase, global::Thrift.Protocol.TAbstractBase
  {
    private ApplicationStateInfo _success;
    private OperationFailedException _operationFailed;

    public ApplicationStateInfo Success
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


    public Isset __isset;

    public getState_result() {
    }

  }

}
}
