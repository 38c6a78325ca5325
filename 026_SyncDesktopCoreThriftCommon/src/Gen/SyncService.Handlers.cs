/*
 * Answers remote calls to the sync client over Thrift. Each _Process method reads one request's
 * arguments from the input protocol, closes the incoming message, calls the matching method on
 * iface_ and writes a Reply message holding the result struct. If anything other than a transport
 * failure is thrown, it writes an Exception message instead. Errors a call declares, such as a
 * mapping that could not be created, are caught inside the handler and stored in a field of the
 * result, so the caller receives them in an ordinary reply. The argument and result classes hold
 * each call's fields and read or write themselves as Thrift structs.
 */
#pragma warning disable 1591

using System;

namespace Sync.Desktop.Core.Thrift.Common.Gen
{
  public partial class SyncService {
    public partial class Processor : global::Thrift.TProcessor {
      /// <summary>
      /// Matches the signature of every _Process method below, so any of them can be held as a
      /// ProcessFunction value. seqid is the request's sequence number, iprot carries the request
      /// and oprot carries the reply.
      /// </summary>
      protected delegate void ProcessFunction(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot);
    #region "Process Methods"
    #region "getBrowseSyncFolderUrl Method"
      /// <summary>
      /// Sets the pattern every handler follows: read the arguments, finish the incoming message,
      /// call iface_, then write either a Reply or an Exception message. Both paths end by writing
      /// the message end and flushing.
      /// </summary>
      public void getBrowseSyncFolderUrl_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new getBrowseSyncFolderUrl_args();
        // The arguments are consumed even when the handler uses none of them, so the input stream
        // ends up past this request's struct.
        args.Read(iprot);
        // The incoming message is closed before iface_ is called, so a failing or slow handler
        // never leaves the request half-read on the input.
        iprot.ReadMessageEnd();
        var result = new getBrowseSyncFolderUrl_result();
        try {
          // The reply header is written only after the handler returns. An exception thrown here
          // therefore reaches the catch blocks before any Reply bytes exist, and only an Exception
          // message is sent.
          result.Success = iface_.getBrowseSyncFolderUrl();
          // The method name and the request's seqid are echoed back so the caller can pair this
          // reply with its request.
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getBrowseSyncFolderUrl", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          // Transport failures are rethrown rather than answered, because an Exception message
          // would need the same broken transport. The caller of this method sees the failure and
          // the reply is abandoned.
          throw;
      }
      catch (Exception ex)
      {
        // The full exception, stack trace included, goes only to standard error. The remote caller
        // receives the generic message built on the next line.
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        // Any unexpected failure is reported as InternalError, whatever its real type, so the
        // caller cannot tell the causes apart.
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        // The message type Exception, with the same name and seqid, tells the caller that this
        // reply carries an application error instead of a result struct.
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getBrowseSyncFolderUrl", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      // Both the Reply path and the Exception path fall through to here, so every answered request
      // is closed the same way.
      oprot.WriteMessageEnd();
      // The flush pushes the buffered reply onto the transport. Without it a buffered transport
      // could hold the answer while the caller waits.
      oprot.Transport.Flush();
    }
    #endregion

    #region "getShowFeedbackFormUrl Method"
    /// <summary>
    /// Same steps as getBrowseSyncFolderUrl_Process. It returns the string from
    /// iface_.getShowFeedbackFormUrl and declares no errors of its own.
    /// </summary>
    public void getShowFeedbackFormUrl_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new getShowFeedbackFormUrl_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new getShowFeedbackFormUrl_result();
        try {
          result.Success = iface_.getShowFeedbackFormUrl();
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getShowFeedbackFormUrl", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getShowFeedbackFormUrl", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "getWebCommandUrl Method"
    /// <summary>
    /// The only handler among the URL getters that takes an input.
    /// </summary>
    public void getWebCommandUrl_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new getWebCommandUrl_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new getWebCommandUrl_result();
        try {
          // args.Command is passed to iface_ unchanged. A value the caller did not send reaches
          // the handler as whatever the args struct holds by default.
          result.Success = iface_.getWebCommandUrl(args.Command);
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getWebCommandUrl", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getWebCommandUrl", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "getMappings Method"
    /// <summary>
    /// Returns iface_.getMappings() as the reply payload. Any failure becomes InternalError, since
    /// this call declares no error fields.
    /// </summary>
    public void getMappings_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new getMappings_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new getMappings_result();
        try {
          result.Success = iface_.getMappings();
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getMappings", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getMappings", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "createMapping Method"
    /// <summary>
    /// The handler returns nothing, so a successful reply is an empty result struct, while a
    /// declared failure travels in the CouldNotCreateMapping field of the same reply.
    /// </summary>
    public void createMapping_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new createMapping_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new createMapping_result();
        try {
          try
          {
            // The inner try surrounds only the iface_ call. Exceptions thrown while the reply is
            // being written still go to the outer catches.
            iface_.createMapping(args.Mapping);
          }
          catch (CouldNotCreateMappingException couldNotCreateMapping)
          {
            // The declared exception is stored instead of rethrown, so it is serialized inside a
            // normal Reply and the caller can raise it as the declared error type.
            result.CouldNotCreateMapping = couldNotCreateMapping;
          }
          // This line is reached both on success and after the declared exception was stored. The
          // result struct alone tells the caller which case happened.
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("createMapping", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("createMapping", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "removeMapping Method"
    /// <summary>
    /// Mirrors createMapping_Process for removal. A CouldNotRemoveMappingException from iface_ goes
    /// back in the reply, and any other exception becomes InternalError.
    /// </summary>
    public void removeMapping_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new removeMapping_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new removeMapping_result();
        try {
          try
          {
            iface_.removeMapping(args.Mapping);
          }
          catch (CouldNotRemoveMappingException couldNotRemoveMapping)
          {
            // Only this exception type is converted into a reply field. Other exceptions escape
            // the inner try and reach the generic handler below.
            result.CouldNotRemoveMapping = couldNotRemoveMapping;
          }
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("removeMapping", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("removeMapping", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "getAvailableForMappingFolders Method"
    /// <summary>
    /// Returns the list from iface_.getAvailableForMappingFolders() with no inputs and no declared
    /// errors.
    /// </summary>
    public void getAvailableForMappingFolders_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new getAvailableForMappingFolders_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new getAvailableForMappingFolders_result();
        try {
          result.Success = iface_.getAvailableForMappingFolders();
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getAvailableForMappingFolders", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getAvailableForMappingFolders", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "getItemInfoByLocalPath Method"
    /// <summary>
    /// Looks up an item by args.LocalPath. A NotFoundException from iface_ is returned as a field
    /// of the reply rather than as an internal error.
    /// </summary>
    public void getItemInfoByLocalPath_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new getItemInfoByLocalPath_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new getItemInfoByLocalPath_result();
        try {
          try
          {
            // When iface_ throws, this assignment never runs, so the reply carries NotFound and no
            // Success value.
            result.Success = iface_.getItemInfoByLocalPath(args.LocalPath);
          }
          catch (NotFoundException notFound)
          {
            // For example, a path the client does not know yields a Reply whose only set field is
            // NotFound.
            result.NotFound = notFound;
          }
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getItemInfoByLocalPath", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getItemInfoByLocalPath", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "getExcludedByPolicyItemsToDisplay Method"
    /// <summary>
    /// Returns iface_.getExcludedByPolicyItemsToDisplay() directly. Every failure is reported as
    /// InternalError.
    /// </summary>
    public void getExcludedByPolicyItemsToDisplay_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new getExcludedByPolicyItemsToDisplay_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new getExcludedByPolicyItemsToDisplay_result();
        try {
          result.Success = iface_.getExcludedByPolicyItemsToDisplay();
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getExcludedByPolicyItemsToDisplay", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getExcludedByPolicyItemsToDisplay", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "linkSharedFolder Method"
    /// <summary>
    /// The handler returns nothing and declares no errors, so the caller sees either an empty Reply
    /// or an InternalError Exception message.
    /// </summary>
    public void linkSharedFolder_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new linkSharedFolder_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new linkSharedFolder_result();
        try {
          // args.ServerPath is the only input.
          iface_.linkSharedFolder(args.ServerPath);
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("linkSharedFolder", global::Thrift.Protocol.TMessageType.Reply, seqid));
          // The result struct is empty here, but writing it still confirms to the caller that
          // linkSharedFolder completed.
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("linkSharedFolder", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "createReadWeblinkWithMaxExpirationPeriodByLocalPath Method"
    /// <summary>
    /// Passes both the local path and the password from the request to iface_ and returns its
    /// result.
    /// </summary>
    public void createReadWeblinkWithMaxExpirationPeriodByLocalPath_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new createReadWeblinkWithMaxExpirationPeriodByLocalPath_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new createReadWeblinkWithMaxExpirationPeriodByLocalPath_result();
        try {
          // The password arrives inside the args struct and is handed to iface_ as-is. The handler
          // never logs it, though the catch below logs whatever the exception text contains.
          result.Success = iface_.createReadWeblinkWithMaxExpirationPeriodByLocalPath(args.LocalPath, args.Password);
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("createReadWeblinkWithMaxExpirationPeriodByLocalPath", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("createReadWeblinkWithMaxExpirationPeriodByLocalPath", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "getTopLevelFolders Method"
    /// <summary>
    /// args.PolicyType selects which top-level folders iface_ returns. No errors are declared, so
    /// all failures become InternalError.
    /// </summary>
    public void getTopLevelFolders_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new getTopLevelFolders_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new getTopLevelFolders_result();
        try {
          result.Success = iface_.getTopLevelFolders(args.PolicyType);
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getTopLevelFolders", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getTopLevelFolders", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "setReadWeblinkPasswordByLocalPathAndLinkId Method"
    /// <summary>
    /// Takes three inputs, the local path, the web link id and the new password, and returns
    /// iface_'s result as Success.
    /// </summary>
    public void setReadWeblinkPasswordByLocalPathAndLinkId_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new setReadWeblinkPasswordByLocalPathAndLinkId_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new setReadWeblinkPasswordByLocalPathAndLinkId_result();
        try {
          // The arguments are passed in the order local path, link id, password. Swapping them
          // would still compile if their types matched, so the order matters here.
          result.Success = iface_.setReadWeblinkPasswordByLocalPathAndLinkId(args.LocalPath, args.WeblinkId, args.Password);
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setReadWeblinkPasswordByLocalPathAndLinkId", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setReadWeblinkPasswordByLocalPathAndLinkId", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "getReadWeblinksByLocalPath Method"
    /// <summary>
    /// Returns the web links iface_ reports for args.LocalPath.
    /// </summary>
    public void getReadWeblinksByLocalPath_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new getReadWeblinksByLocalPath_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new getReadWeblinksByLocalPath_result();
        try {
          result.Success = iface_.getReadWeblinksByLocalPath(args.LocalPath);
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getReadWeblinksByLocalPath", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getReadWeblinksByLocalPath", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "createReadWeblinkWithoutExpirationDateByServerPath Method"
    /// <summary>
    /// Like the local-path link creator, but keyed by args.ServerPath. It returns the link iface_
    /// creates with the supplied password.
    /// </summary>
    public void createReadWeblinkWithoutExpirationDateByServerPath_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new createReadWeblinkWithoutExpirationDateByServerPath_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new createReadWeblinkWithoutExpirationDateByServerPath_result();
        try {
          result.Success = iface_.createReadWeblinkWithoutExpirationDateByServerPath(args.ServerPath, args.Password);
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("createReadWeblinkWithoutExpirationDateByServerPath", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("createReadWeblinkWithoutExpirationDateByServerPath", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "getOfficePluginConfiguration Method"
    /// <summary>
    /// The two plugin-configuration handlers take no input and return whatever configuration iface_
    /// supplies. Neither declares errors.
    /// </summary>
    public void getOfficePluginConfiguration_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new getOfficePluginConfiguration_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new getOfficePluginConfiguration_result();
        try {
          result.Success = iface_.getOfficePluginConfiguration();
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getOfficePluginConfiguration", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getOfficePluginConfiguration", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "getOutlookPluginConfiguration Method"
    /// <summary>
    /// Same steps as getOfficePluginConfiguration_Process, calling
    /// iface_.getOutlookPluginConfiguration instead.
    /// </summary>
    public void getOutlookPluginConfiguration_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new getOutlookPluginConfiguration_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new getOutlookPluginConfiguration_result();
        try {
          result.Success = iface_.getOutlookPluginConfiguration();
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getOutlookPluginConfiguration", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getOutlookPluginConfiguration", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview Method"
    /// <summary>
    /// The only handler with three declared errors. Whichever one iface_ throws is stored in its
    /// own result field, and the reply is still a normal Reply.
    /// </summary>
    public void setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview_result();
        try {
          try
          {
            // args.FolderRuleSet is passed unchanged, and the call returns nothing.
            iface_.setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview(args.FolderRuleSet);
          }
          catch (CouldNotCreateMappingException couldNotCreateMapping)
          {
            // C# tries these catch clauses in order and takes only the first that matches, so at
            // most one error field is set per reply.
            result.CouldNotCreateMapping = couldNotCreateMapping;
          }
          catch (CouldNotRemoveMappingException couldNotRemoveMapping)
          {
            // A removal failure lands in CouldNotRemoveMapping, which the caller can tell apart
            // from a creation failure.
            result.CouldNotRemoveMapping = couldNotRemoveMapping;
          }
          catch (OperationFailedException operationFailed)
          {
            // Any other failure iface_ reports as OperationFailedException is returned here.
            // Exceptions of other types still become InternalError.
            result.OperationFailed = operationFailed;
          }
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
    #endregion

    #region "getDiagnosticServiceUrl Method"
    /// <summary>
    /// Returns the URL from iface_.getDiagnosticServiceUrl() and declares no errors.
    /// </summary>
    public void getDiagnosticServiceUrl_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
    {
        var args = new getDiagnosticServiceUrl_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        var result = new getDiagnosticServiceUrl_result();
        try {
          result.Success = iface_.getDiagnosticServiceUrl();
          oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getDiagnosticServiceUrl", global::Thrift.Protocol.TMessageType.Reply, seqid));
          result.Write(oprot);
        }
        catch (global::Thrift.Transport.TTransportException)
        {
          throw;
      }
      catch (Exception ex)
      {
        System.Console.Error.WriteLine("Error occurred in processor:");
        System.Console.Error.WriteLine(ex.ToString());
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getDiagnosticServiceUrl", global::Thrift.Protocol.TMessageType.Exception, seqid));
        x.Write(oprot);
      }
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }

    #endregion
  }
  #endregion // "Process Methods"

  #region "Arguments and Results"
  #region "getClientID Method"
  #region "getClientID Arguments"
  /// <summary>
  /// Marked serializable so instances can pass through .NET binary serialization as well as Thrift.
  /// </summary>
  [System.SerializableAttribute]
  public class getClientID_args : global::Thrift.Protocol.TBase
  {

    /// <summary>
    /// The args struct has no fields, so there is nothing to initialize.
    /// </summary>
    public getClientID_args() {
    }

    /// <summary>
    /// Reads a struct from iprot field by field until the stop marker. Because this struct defines
    /// no fields, every field it meets is skipped.
    /// </summary>
    public void Read (global::Thrift.Protocol.TProtocol iprot)
    {
      // The depth counter lets the protocol refuse structs nested deeper than its limit. The
      // finally block below lowers it again even when reading throws.
      iprot.IncrementRecursionDepth();
      try
      {
        global::Thrift.Protocol.TField field;
        // Struct begin and end must bracket the field loop, so protocols that frame structs stay
        // in step.
        iprot.ReadStructBegin();
        while (true)
        {
          // Each field header gives a type and a numeric id. The loop stops only at a Stop-type
          // header.
          field = iprot.ReadFieldBegin();
          if (field.Type == global::Thrift.Protocol.TType.Stop) { 
            break;
          }
          switch (field.ID)
          {
            default: 
              // Skipping by type consumes the whole field, nested containers included. A caller
              // that sends extra fields therefore still parses.
              global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
              break;
          }
          // Every field header is matched by a field end, including the skipped ones.
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
      }
      finally
      {
        // Runs on both success and failure, so the depth counter stays balanced for the next read
        // on the same protocol.
        iprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// Writes an empty struct: the begin marker, an immediate field stop and the end marker.
    /// </summary>
    public void Write(global::Thrift.Protocol.TProtocol oprot) {
      oprot.IncrementRecursionDepth();
      try
      {
        var struc = new global::Thrift.Protocol.TStruct("getClientID_args");
        oprot.WriteStructBegin(struc);
        // With no fields to write, the stop marker alone tells the reader the struct is complete.
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
      finally
      {
        // Balances the increment above even if a write throws.
        oprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// Always returns "getClientID_args()", since there are no fields to list.
    /// </summary>
    public override string ToString() {
      var __sb = new System.Text.StringBuilder("getClientID_args(");
      __sb.Append(")");
      return __sb.ToString();
    }

  }
  #endregion


  #region "getClientID Result"
  [System.SerializableAttribute]
  public partial class getClientID_result : global::Thrift.Protocol.TBase
  {
    /// <summary>
    /// Holds the call's return value. It is read from field id 0 in Read.
    /// </summary>
    private string _success;
    /// <summary>
    /// Holds a declared failure. It is read from field id 1 when the peer sends one.
    /// </summary>
    private OperationFailedException _operationFailed;

    /// <summary>
    /// Records which fields were assigned through their property setters. The flag stays true even
    /// when the assigned value is null.
    /// </summary>
    public Isset __isset;
    /// <summary>
    /// Each flag starts false in a new result and is set only by the matching property setter.
    /// </summary>
    public struct Isset {
      public bool success;
      public bool operationFailed;
    }

    /// <summary>
    /// The setter both stores the value and marks it present, so assigning through the property is
    /// how a field counts as set.
    /// </summary>
    public string Success
    {
      get
      {
        return _success;
      }
      set
      {
        // The flag is raised before the value is stored. For example, Success = null still marks
        // success as set.
        __isset.success = true;
        this._success = value;
      }
    }

    /// <summary>
    /// Same set-tracking as Success, for the OperationFailedException field.
    /// </summary>
    public OperationFailedException OperationFailed
    {
      get
      {
        return _operationFailed;
      }
      set
      {
        // Setting this marks operationFailed even when success is also set, since nothing here
        // keeps the two apart.
        __isset.operationFailed = true;
        this._operationFailed = value;
      }
    }


    /// <summary>
    /// Both fields start null, with both isset flags false.
    /// </summary>
    public getClientID_result() {
    }

    /// <summary>
    /// Reads fields by id. Id 0 must be a string and id 1 a struct, and anything else is skipped.
    /// </summary>
    public void Read (global::Thrift.Protocol.TProtocol iprot)
    {
      // Guards nesting depth for the OperationFailedException read inside the loop as well as for
      // this struct.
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
            // Field id 0 carries the success value.
            case 0:
              // A field whose type does not match is skipped, not read, so Success and its isset
              // flag stay untouched.
              if (field.Type == global::Thrift.Protocol.TType.String) {
              Success = iprot.ReadString();
              } else { 
                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            // Field id 1 carries the declared OperationFailedException.
            case 1:
              if (field.Type == global::Thrift.Protocol.TType.Struct) {
                // A fresh exception object is created and then filled from the stream, so the
                // property is set, and marked, before its fields are read.
                OperationFailed = new OperationFailedException();
                OperationFailed.Read(iprot);
              } else { 
                global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            // Unknown field ids are skipped by type, so a reply carrying extra fields still
            // parses.
            default: 
              global::Thrift.Protocol.TProtocolUtil.Skip(iprot, field.Type);
              break;
          }
          // Each field is closed before the next header is read, whether it was used or skipped.
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
      }
      finally
      {
        // Restores the depth counter even if a nested read throws.
        iprot.DecrementRecursionDepth();
      }
    }
  }
  #endregion
  #endregion
  #endregion // "Arguments and Results"
  }
}
#pragma warning restore 1591
