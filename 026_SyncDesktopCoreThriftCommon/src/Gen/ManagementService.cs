/*
 * Carries ManagementService calls over Apache Thrift in both directions. The Client half turns
 * each method call into a Call message on oprot_ and then blocks reading the reply from iprot_.
 * The Processor half reads an incoming message, picks a handler by method name from processMap_,
 * and answers through an ISync implementation. Each client method is a send_X/recv_X pair that
 * must run in that order on the same connection, because recv_X reads whatever message arrives
 * next. Server handlers put declared exceptions into result fields, turn other failures into an
 * InternalError TApplicationException, and rethrow transport exceptions.
 */
#pragma warning disable 1591

using System;

namespace Sync.Desktop.Core.Thrift.Common.Gen {
  public partial class ManagementService {
    public partial class Client : IDisposable, Iface, ISync {
      /// <summary>
      /// Reads the reply to a getDiagnosicServiceBaseUrl call, whose request must already have been
      /// flushed before this blocks on iprot_. It has the same three outcomes as the other
      /// value-returning recv methods: a server TApplicationException is rethrown, a set success
      /// field is returned, and a reply with neither becomes a MissingResult error.
      /// </summary>
      public string recv_getDiagnosicServiceBaseUrl()
      {
        // The header is read first so its type can decide whether the body is a
        // TApplicationException or the result struct; only the header's type is consulted here.
        global::Thrift.Protocol.TMessage msg = iprot_.ReadMessageBegin();
        if (msg.Type == global::Thrift.Protocol.TMessageType.Exception) {
          global::Thrift.TApplicationException x = global::Thrift.TApplicationException.Read(iprot_);
          // The message is ended before throwing, so the protocol finishes the current message and
          // the next recv starts at a fresh header.
          iprot_.ReadMessageEnd();
          throw x;
        }
        // Reading the result struct fills only the fields present on the wire and marks each one
        // in __isset; the success flag is what separates a real value from an absent one.
        getDiagnosicServiceBaseUrl_result result = new getDiagnosicServiceBaseUrl_result();
        result.Read(iprot_);
        iprot_.ReadMessageEnd();
        if (result.__isset.success) {
          return result.Success;
        }
        // Reached when the server replied normally but set no success field; the client reports
        // this as an error instead of returning a default value.
        throw new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.MissingResult, "getDiagnosicServiceBaseUrl failed: unknown result");
      }
    
      /// <summary>
      /// Blocking round trip: it writes the call, then waits for the server's reply, so it returns
      /// only after the server has answered, or throws if the answer was an exception.
      /// </summary>
      public void setSpeedLimits(SpeedLimits speedLimits)
      {
        send_setSpeedLimits(speedLimits);
        recv_setSpeedLimits();
      }

      public void send_setSpeedLimits(SpeedLimits speedLimits)
      {
        // The header carries the method name that the Processor uses as its processMap_ key, plus
        // the current seqid_, which the server copies into its reply; no method shown here changes
        // seqid_.
        oprot_.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setSpeedLimits", global::Thrift.Protocol.TMessageType.Call, seqid_));
        setSpeedLimits_args args = new setSpeedLimits_args();
        // The args struct holds the single field; Write serializes it as the message body between
        // WriteMessageBegin and WriteMessageEnd.
        args.SpeedLimits = speedLimits;
        args.Write(oprot_);
        oprot_.WriteMessageEnd();
        // Flush pushes the buffered call onto the transport; without it, a buffered transport
        // could hold the request while recv_ waits for a reply.
        oprot_.Transport.Flush();
      }

      /// <summary>
      /// setSpeedLimits declares no return value and no exception, so after the exception-type
      /// check the result struct is read only to consume the reply body.
      /// </summary>
      public void recv_setSpeedLimits()
      {
        global::Thrift.Protocol.TMessage msg = iprot_.ReadMessageBegin();
        if (msg.Type == global::Thrift.Protocol.TMessageType.Exception) {
          global::Thrift.TApplicationException x = global::Thrift.TApplicationException.Read(iprot_);
          iprot_.ReadMessageEnd();
          throw x;
        }
        setSpeedLimits_result result = new setSpeedLimits_result();
        result.Read(iprot_);
        iprot_.ReadMessageEnd();
        return;
      }

      /// <summary>
      /// Same send/recv round trip as setSpeedLimits, but the reply must carry a success value.
      /// </summary>
      public SpeedLimits getSpeedLimits()
      {
        send_getSpeedLimits();
        return recv_getSpeedLimits();
      }

      /// <summary>
      /// Even with no arguments, an empty args struct is written so that the message body is a
      /// well-formed struct the server can read.
      /// </summary>
      public void send_getSpeedLimits()
      {
        oprot_.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getSpeedLimits", global::Thrift.Protocol.TMessageType.Call, seqid_));
        getSpeedLimits_args args = new getSpeedLimits_args();
        args.Write(oprot_);
        oprot_.WriteMessageEnd();
        oprot_.Transport.Flush();
      }

      /// <summary>
      /// Expects the reply to a getSpeedLimits Call and returns the SpeedLimits from the result's
      /// success field.
      /// </summary>
      public SpeedLimits recv_getSpeedLimits()
      {
        global::Thrift.Protocol.TMessage msg = iprot_.ReadMessageBegin();
        if (msg.Type == global::Thrift.Protocol.TMessageType.Exception) {
          global::Thrift.TApplicationException x = global::Thrift.TApplicationException.Read(iprot_);
          iprot_.ReadMessageEnd();
          throw x;
        }
        getSpeedLimits_result result = new getSpeedLimits_result();
        result.Read(iprot_);
        iprot_.ReadMessageEnd();
        if (result.__isset.success) {
          return result.Success;
        }
        throw new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.MissingResult, "getSpeedLimits failed: unknown result");
      }

      /// <summary>
      /// Round trip for getCurrentAccessToken; a server TApplicationException, or a reply without a
      /// value, surfaces here as an exception.
      /// </summary>
      public AccessToken getCurrentAccessToken()
      {
        send_getCurrentAccessToken();
        return recv_getCurrentAccessToken();
      }

      public void send_getCurrentAccessToken()
      {
        oprot_.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getCurrentAccessToken", global::Thrift.Protocol.TMessageType.Call, seqid_));
        getCurrentAccessToken_args args = new getCurrentAccessToken_args();
        args.Write(oprot_);
        oprot_.WriteMessageEnd();
        oprot_.Transport.Flush();
      }

      public AccessToken recv_getCurrentAccessToken()
      {
        global::Thrift.Protocol.TMessage msg = iprot_.ReadMessageBegin();
        if (msg.Type == global::Thrift.Protocol.TMessageType.Exception) {
          global::Thrift.TApplicationException x = global::Thrift.TApplicationException.Read(iprot_);
          iprot_.ReadMessageEnd();
          throw x;
        }
        getCurrentAccessToken_result result = new getCurrentAccessToken_result();
        result.Read(iprot_);
        iprot_.ReadMessageEnd();
        if (result.__isset.success) {
          return result.Success;
        }
        throw new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.MissingResult, "getCurrentAccessToken failed: unknown result");
      }

      /// <summary>
      /// Round trip for getReadWeblinkPolicy, following the same send/recv pattern as
      /// getSpeedLimits.
      /// </summary>
      public WeblinkPolicyRule getReadWeblinkPolicy()
      {
        send_getReadWeblinkPolicy();
        return recv_getReadWeblinkPolicy();
      }

      public void send_getReadWeblinkPolicy()
      {
        oprot_.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getReadWeblinkPolicy", global::Thrift.Protocol.TMessageType.Call, seqid_));
        getReadWeblinkPolicy_args args = new getReadWeblinkPolicy_args();
        args.Write(oprot_);
        oprot_.WriteMessageEnd();
        oprot_.Transport.Flush();
      }

      public WeblinkPolicyRule recv_getReadWeblinkPolicy()
      {
        global::Thrift.Protocol.TMessage msg = iprot_.ReadMessageBegin();
        if (msg.Type == global::Thrift.Protocol.TMessageType.Exception) {
          global::Thrift.TApplicationException x = global::Thrift.TApplicationException.Read(iprot_);
          iprot_.ReadMessageEnd();
          throw x;
        }
        getReadWeblinkPolicy_result result = new getReadWeblinkPolicy_result();
        result.Read(iprot_);
        iprot_.ReadMessageEnd();
        if (result.__isset.success) {
          return result.Success;
        }
        throw new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.MissingResult, "getReadWeblinkPolicy failed: unknown result");
      }

      /// <summary>
      /// Void call that can fail with a declared OperationFailedException: the server places it in
      /// the result struct, and recv_enableDesktopPlugin rethrows it here on the client.
      /// </summary>
      public void enableDesktopPlugin(DesktopPluginType desktopPluginType)
      {
        send_enableDesktopPlugin(desktopPluginType);
        recv_enableDesktopPlugin();
      }

      public void send_enableDesktopPlugin(DesktopPluginType desktopPluginType)
      {
        oprot_.WriteMessageBegin(new global::Thrift.Protocol.TMessage("enableDesktopPlugin", global::Thrift.Protocol.TMessageType.Call, seqid_));
        enableDesktopPlugin_args args = new enableDesktopPlugin_args();
        args.DesktopPluginType = desktopPluginType;
        args.Write(oprot_);
        oprot_.WriteMessageEnd();
        oprot_.Transport.Flush();
      }

      /// <summary>
      /// An Exception message is rethrown; otherwise the result struct is read, and its
      /// operationFailed flag is the only thing checked, since there is no value to return.
      /// </summary>
      public void recv_enableDesktopPlugin()
      {
        global::Thrift.Protocol.TMessage msg = iprot_.ReadMessageBegin();
        if (msg.Type == global::Thrift.Protocol.TMessageType.Exception) {
          global::Thrift.TApplicationException x = global::Thrift.TApplicationException.Read(iprot_);
          iprot_.ReadMessageEnd();
          throw x;
        }
        enableDesktopPlugin_result result = new enableDesktopPlugin_result();
        result.Read(iprot_);
        iprot_.ReadMessageEnd();
        // A set operationFailed field means the server-side method threw OperationFailedException;
        // the exception object read from the wire is thrown straight to the caller.
        if (result.__isset.operationFailed) {
          throw result.OperationFailed;
        }
        return;
      }

      /// <summary>
      /// Mirrors enableDesktopPlugin under the other method name, with the same failure handling.
      /// </summary>
      public void disableDesktopPlugin(DesktopPluginType desktopPluginType)
      {
        send_disableDesktopPlugin(desktopPluginType);
        recv_disableDesktopPlugin();
      }

      public void send_disableDesktopPlugin(DesktopPluginType desktopPluginType)
      {
        oprot_.WriteMessageBegin(new global::Thrift.Protocol.TMessage("disableDesktopPlugin", global::Thrift.Protocol.TMessageType.Call, seqid_));
        disableDesktopPlugin_args args = new disableDesktopPlugin_args();
        args.DesktopPluginType = desktopPluginType;
        args.Write(oprot_);
        oprot_.WriteMessageEnd();
        oprot_.Transport.Flush();
      }

      public void recv_disableDesktopPlugin()
      {
        global::Thrift.Protocol.TMessage msg = iprot_.ReadMessageBegin();
        if (msg.Type == global::Thrift.Protocol.TMessageType.Exception) {
          global::Thrift.TApplicationException x = global::Thrift.TApplicationException.Read(iprot_);
          iprot_.ReadMessageEnd();
          throw x;
        }
        disableDesktopPlugin_result result = new disableDesktopPlugin_result();
        result.Read(iprot_);
        iprot_.ReadMessageEnd();
        if (result.__isset.operationFailed) {
          throw result.OperationFailed;
        }
        return;
      }

      /// <summary>
      /// Value-returning call that also declares OperationFailedException, so its recv has four
      /// outcomes: application exception, value, declared exception, or missing result.
      /// </summary>
      public DesktopPluginStatus getDesktopPluginStatus(DesktopPluginType desktopPluginType)
      {
        send_getDesktopPluginStatus(desktopPluginType);
        return recv_getDesktopPluginStatus();
      }

      public void send_getDesktopPluginStatus(DesktopPluginType desktopPluginType)
      {
        oprot_.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getDesktopPluginStatus", global::Thrift.Protocol.TMessageType.Call, seqid_));
        getDesktopPluginStatus_args args = new getDesktopPluginStatus_args();
        args.DesktopPluginType = desktopPluginType;
        args.Write(oprot_);
        oprot_.WriteMessageEnd();
        oprot_.Transport.Flush();
      }

      public DesktopPluginStatus recv_getDesktopPluginStatus()
      {
        global::Thrift.Protocol.TMessage msg = iprot_.ReadMessageBegin();
        if (msg.Type == global::Thrift.Protocol.TMessageType.Exception) {
          global::Thrift.TApplicationException x = global::Thrift.TApplicationException.Read(iprot_);
          iprot_.ReadMessageEnd();
          throw x;
        }
        getDesktopPluginStatus_result result = new getDesktopPluginStatus_result();
        result.Read(iprot_);
        iprot_.ReadMessageEnd();
        // success is checked first; when a handler built like getState_Process catches
        // OperationFailedException, success stays unset, so only one of these two branches
        // applies.
        if (result.__isset.success) {
          return result.Success;
        }
        if (result.__isset.operationFailed) {
          throw result.OperationFailed;
        }
        // A reply with neither field set, such as an empty result struct, ends here as
        // MissingResult.
        throw new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.MissingResult, "getDesktopPluginStatus failed: unknown result");
      }
    }
    public partial class Processor : global::Thrift.TProcessor {
      /// <summary>
      /// Registers one ProcessFunction per method name. Each key must match, exactly, the name a
      /// client writes in its message header, including spellings such as
      /// getDiagnosicServiceBaseUrl; otherwise the call falls into the UnknownMethod path of
      /// Process.
      /// </summary>
      public Processor(ISync iface)
      {
        // Every handler calls into this ISync instance, which does the actual work for each
        // method.
        iface_ = iface;
        processMap_["getState"] = getState_Process;
        processMap_["getUnifiedLoginPageUri"] = getUnifiedLoginPageUri_Process;
        processMap_["getUnifiedLoginRedirectUri"] = getUnifiedLoginRedirectUri_Process;
        processMap_["login"] = login_Process;
        processMap_["loginByAccessCode"] = loginByAccessCode_Process;
        processMap_["shutdown"] = shutdown_Process;
        processMap_["restart"] = restart_Process;
        processMap_["unlinkShutdownAndKeepLocalData"] = unlinkShutdownAndKeepLocalData_Process;
        processMap_["unlinkRestartAndKeepLocalData"] = unlinkRestartAndKeepLocalData_Process;
        processMap_["unlinkShutdownAndRemoveLocalData"] = unlinkShutdownAndRemoveLocalData_Process;
        processMap_["unlinkRestartAndRemoveLocalData"] = unlinkRestartAndRemoveLocalData_Process;
        processMap_["getUserLoginData"] = getUserLoginData_Process;
        processMap_["getCurrentClientInfo"] = getCurrentClientInfo_Process;
        processMap_["getCurrentUserInfo"] = getCurrentUserInfo_Process;
        processMap_["beginCreateAndSendDiagnosticReport"] = beginCreateAndSendDiagnosticReport_Process;
        processMap_["beginCreateDiagnosticReportWithoutSending"] = beginCreateDiagnosticReportWithoutSending_Process;
        processMap_["getDiagnosticReportInfo"] = getDiagnosticReportInfo_Process;
        processMap_["saveCurrentIssuesReportToFile"] = saveCurrentIssuesReportToFile_Process;
        processMap_["getSyncIssueList"] = getSyncIssueList_Process;
        processMap_["reportSyncIssueWithoutAffectedItem"] = reportSyncIssueWithoutAffectedItem_Process;
        processMap_["reportSyncIssueWithoutAffectedItemFixed"] = reportSyncIssueWithoutAffectedItemFixed_Process;
        processMap_["setMaxSafeItemsCount"] = setMaxSafeItemsCount_Process;
        processMap_["getApplicationVersion"] = getApplicationVersion_Process;
        processMap_["setUpdateServiceUrlAndReportInfo"] = setUpdateServiceUrlAndReportInfo_Process;
        processMap_["getDiagnosicServiceBaseUrl"] = getDiagnosicServiceBaseUrl_Process;
        processMap_["setSpeedLimits"] = setSpeedLimits_Process;
        processMap_["getSpeedLimits"] = getSpeedLimits_Process;
        processMap_["getCurrentAccessToken"] = getCurrentAccessToken_Process;
        processMap_["getReadWeblinkPolicy"] = getReadWeblinkPolicy_Process;
        processMap_["enableDesktopPlugin"] = enableDesktopPlugin_Process;
        processMap_["disableDesktopPlugin"] = disableDesktopPlugin_Process;
        processMap_["getDesktopPluginStatus"] = getDesktopPluginStatus_Process;
      }

      /// <summary>
      /// Handler signature: seqid is the caller's sequence id to copy into the reply, iprot is
      /// positioned just after the message header, and oprot receives the whole reply message.
      /// </summary>
      protected delegate void ProcessFunction(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot);
      private ISync iface_;
      /// <summary>
      /// Keyed by Thrift method name; it is protected, so a subclass can add or replace handlers
      /// after construction.
      /// </summary>
      protected System.Collections.Generic.Dictionary<string, ProcessFunction> processMap_ = new System.Collections.Generic.Dictionary<string, ProcessFunction>();

      /// <summary>
      /// Handles one incoming message per call. It returns false when an IOException is thrown
      /// while reading or dispatching, and true after a dispatched call or after answering an
      /// unknown method name. Other exception types are not caught here and propagate to the
      /// caller.
      /// </summary>
      public bool Process(global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
      {
        try
        {
          global::Thrift.Protocol.TMessage msg = iprot.ReadMessageBegin();
          ProcessFunction fn;
          // TryGetValue leaves fn null when the name is not registered, which the next check
          // relies on.
          processMap_.TryGetValue(msg.Name, out fn);
          if (fn == null) {
            // The unknown call's argument struct is skipped and its message ended, so the input
            // stream sits at the next header before the error reply is written.
            global::Thrift.Protocol.TProtocolUtil.Skip(iprot, global::Thrift.Protocol.TType.Struct);
            iprot.ReadMessageEnd();
            // For example, a header named foo produces an UnknownMethod exception with the text
            // Invalid method name: 'foo', sent back under the same name and seqid so the client's
            // recv reads it as an Exception message.
            global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.UnknownMethod, "Invalid method name: '" + msg.Name + "'");
            oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage(msg.Name, global::Thrift.Protocol.TMessageType.Exception, msg.SeqID));
            x.Write(oprot);
            oprot.WriteMessageEnd();
            oprot.Transport.Flush();
            return true;
          }
          // The handler reads the arguments itself, so iprot is handed over right after the
          // header.
          fn(msg.SeqID, iprot, oprot);
        }
        catch (System.IO.IOException)
        {
          // An IOException ends processing with false, and nothing is written to oprot.
          return false;
        }
        return true;
      }

      /// <summary>
      /// Handler pattern for the value-returning methods: read the args and end the input message,
      /// call the ISync method, then write a Reply carrying the result struct.
      /// </summary>
      public void getState_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
      {
        getState_args args = new getState_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        getState_result result = new getState_result();
        // The outer try covers both the call and the reply writing; the inner try catches only the
        // exception type declared for getState.
        try {
          try {
            result.Success = iface_.getState();
          } catch (OperationFailedException operationFailed) {
            // A declared OperationFailedException is sent as a normal Reply with operationFailed
            // set and success unset, so the client can rethrow the same exception type.
            result.OperationFailed = operationFailed;
          }
          // The reply reuses the caller's seqid so that the response can be paired with its
          // request.
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getState", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        } catch (global::Thrift.Transport.TTransportException)
        {
          // Transport exceptions are rethrown unchanged and get no error reply from this handler.
          throw;
        }
        catch (Exception ex)
        {
          // Any other exception, whether from the ISync call or from writing the result, is logged
          // to standard error and replaced by a generic InternalError; the original message is not
          // sent to the client.
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
          global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getState", global::Thrift.Protocol.TMessageType.Exception, seqid));
          x.Write(oprot);
        }
        // The Reply path and the Exception path share this closing step, so the message is ended
        // and flushed whichever header was written.
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }

      /// <summary>
      /// getUnifiedLoginPageUri declares no exceptions, so any failure of the ISync call, an
      /// OperationFailedException included, reaches the client only as the InternalError
      /// TApplicationException.
      /// </summary>
      public void getUnifiedLoginPageUri_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
      {
        getUnifiedLoginPageUri_args args = new getUnifiedLoginPageUri_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        getUnifiedLoginPageUri_result result = new getUnifiedLoginPageUri_result();
        try {
          // LoginHint is whatever the args struct read from the message, and it is passed on
          // unchanged.
          result.Success = iface_.getUnifiedLoginPageUri(args.LoginHint);
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getUnifiedLoginPageUri", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        } catch (global::Thrift.Transport.TTransportException)
        {
          throw;
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
          global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getUnifiedLoginPageUri", global::Thrift.Protocol.TMessageType.Exception, seqid));
          x.Write(oprot);
        }
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }

      /// <summary>
      /// No arguments go to ISync, but the empty args struct is still read, so the input message is
      /// consumed before the reply is written.
      /// </summary>
      public void getUnifiedLoginRedirectUri_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
      {
        getUnifiedLoginRedirectUri_args args = new getUnifiedLoginRedirectUri_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        getUnifiedLoginRedirectUri_result result = new getUnifiedLoginRedirectUri_result();
        try {
          result.Success = iface_.getUnifiedLoginRedirectUri();
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getUnifiedLoginRedirectUri", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        } catch (global::Thrift.Transport.TTransportException)
        {
          throw;
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
          global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getUnifiedLoginRedirectUri", global::Thrift.Protocol.TMessageType.Exception, seqid));
          x.Write(oprot);
        }
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }

      /// <summary>
      /// login has no return value but declares two exceptions; each one caught here is stored in
      /// its own result field and sent in a normal Reply.
      /// </summary>
      public void login_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
      {
        login_args args = new login_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        login_result result = new login_result();
        try {
          try {
            // The outcome goes back only through the result struct: when no exception is thrown,
            // both fields stay unset and the client sees an empty successful reply.
            iface_.login(args.UserName, args.Password);
          } catch (OperationFailedException operationFailed) {
            result.OperationFailed = operationFailed;
          } catch (AuthenticationException authenticationException) {
            result.AuthenticationException = authenticationException;
          }
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("login", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        } catch (global::Thrift.Transport.TTransportException)
        {
          throw;
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
          global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("login", global::Thrift.Protocol.TMessageType.Exception, seqid));
          x.Write(oprot);
        }
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }

      /// <summary>
      /// Same reply shape as login: a declared OperationFailedException or AuthenticationException
      /// goes into its own result field.
      /// </summary>
      public void loginByAccessCode_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
      {
        loginByAccessCode_args args = new loginByAccessCode_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        loginByAccessCode_result result = new loginByAccessCode_result();
        try {
          try {
            // The three values read from the args struct are forwarded in this order to
            // loginByAccessCode.
            iface_.loginByAccessCode(args.PodId, args.AccessCode, args.UnifiedLoginExternalUrls);
          } catch (OperationFailedException operationFailed) {
            result.OperationFailed = operationFailed;
          } catch (AuthenticationException authenticationException) {
            result.AuthenticationException = authenticationException;
          }
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("loginByAccessCode", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        } catch (global::Thrift.Transport.TTransportException)
        {
          throw;
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
          global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("loginByAccessCode", global::Thrift.Protocol.TMessageType.Exception, seqid));
          x.Write(oprot);
        }
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }

      /// <summary>
      /// shutdown writes nothing to oprot on any path: the client gets no reply, and an exception
      /// from ISync is only logged.
      /// </summary>
      public void shutdown_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
      {
        shutdown_args args = new shutdown_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        // Only the ISync call is guarded; a failure while reading the args happens before this try
        // and propagates to Process.
        try {
          iface_.shutdown();
        } catch (global::Thrift.Transport.TTransportException)
        {
          throw;
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
        }
      }

      /// <summary>
      /// restart uses the same no-reply handling as shutdown.
      /// </summary>
      public void restart_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
      {
        restart_args args = new restart_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        try {
          iface_.restart();
        } catch (global::Thrift.Transport.TTransportException)
        {
          throw;
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
        }
      }

      /// <summary>
      /// Void call with no declared exceptions: on success, an empty result struct is written as
      /// the Reply so the client can tell the call finished, and any exception becomes
      /// InternalError.
      /// </summary>
      public void unlinkShutdownAndKeepLocalData_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
      {
        unlinkShutdownAndKeepLocalData_args args = new unlinkShutdownAndKeepLocalData_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        unlinkShutdownAndKeepLocalData_result result = new unlinkShutdownAndKeepLocalData_result();
        try {
          iface_.unlinkShutdownAndKeepLocalData();
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("unlinkShutdownAndKeepLocalData", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        } catch (global::Thrift.Transport.TTransportException)
        {
          throw;
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
          global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("unlinkShutdownAndKeepLocalData", global::Thrift.Protocol.TMessageType.Exception, seqid));
          x.Write(oprot);
        }
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }

      /// <summary>
      /// Same empty-reply handling as unlinkShutdownAndKeepLocalData, applied to
      /// unlinkRestartAndKeepLocalData.
      /// </summary>
      public void unlinkRestartAndKeepLocalData_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
      {
        unlinkRestartAndKeepLocalData_args args = new unlinkRestartAndKeepLocalData_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        unlinkRestartAndKeepLocalData_result result = new unlinkRestartAndKeepLocalData_result();
        try {
          iface_.unlinkRestartAndKeepLocalData();
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("unlinkRestartAndKeepLocalData", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        } catch (global::Thrift.Transport.TTransportException)
        {
          throw;
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
          global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("unlinkRestartAndKeepLocalData", global::Thrift.Protocol.TMessageType.Exception, seqid));
          x.Write(oprot);
        }
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }

      /// <summary>
      /// Same empty-reply handling, applied to unlinkShutdownAndRemoveLocalData.
      /// </summary>
      public void unlinkShutdownAndRemoveLocalData_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
      {
        unlinkShutdownAndRemoveLocalData_args args = new unlinkShutdownAndRemoveLocalData_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        unlinkShutdownAndRemoveLocalData_result result = new unlinkShutdownAndRemoveLocalData_result();
        try {
          iface_.unlinkShutdownAndRemoveLocalData();
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("unlinkShutdownAndRemoveLocalData", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        } catch (global::Thrift.Transport.TTransportException)
        {
          throw;
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
          global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("unlinkShutdownAndRemoveLocalData", global::Thrift.Protocol.TMessageType.Exception, seqid));
          x.Write(oprot);
        }
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }

      /// <summary>
      /// Same empty-reply handling, applied to unlinkRestartAndRemoveLocalData.
      /// </summary>
      public void unlinkRestartAndRemoveLocalData_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
      {
        unlinkRestartAndRemoveLocalData_args args = new unlinkRestartAndRemoveLocalData_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        unlinkRestartAndRemoveLocalData_result result = new unlinkRestartAndRemoveLocalData_result();
        try {
          iface_.unlinkRestartAndRemoveLocalData();
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("unlinkRestartAndRemoveLocalData", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        } catch (global::Thrift.Transport.TTransportException)
        {
          throw;
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
          global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("unlinkRestartAndRemoveLocalData", global::Thrift.Protocol.TMessageType.Exception, seqid));
          x.Write(oprot);
        }
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }

      /// <summary>
      /// Sends the value returned by getUserLoginData in the success field; no exceptions are
      /// declared, so any failure becomes InternalError.
      /// </summary>
      public void getUserLoginData_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
      {
        getUserLoginData_args args = new getUserLoginData_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        getUserLoginData_result result = new getUserLoginData_result();
        try {
          result.Success = iface_.getUserLoginData();
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getUserLoginData", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        } catch (global::Thrift.Transport.TTransportException)
        {
          throw;
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
          global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getUserLoginData", global::Thrift.Protocol.TMessageType.Exception, seqid));
          x.Write(oprot);
        }
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }

    }

  }
}
#pragma warning restore 1591
