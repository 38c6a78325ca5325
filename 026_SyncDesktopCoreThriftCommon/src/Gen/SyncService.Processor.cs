/*
 * Carries remote calls in both directions between a caller and the sync engine as Thrift messages.
 * On the calling side, Client splits each operation into two steps: a send_ step writes a Call
 * message holding an args struct and flushes it, and a recv_ step reads the next message and turns
 * it into a return value or a thrown exception. On the serving side, Processor reads a message
 * header and looks up the handler registered under that name. The handler reads the args, calls
 * the ISync implementation and writes a Reply or Exception message carrying the caller's sequence
 * id. Both sides need each request and each reply to be fully written and fully read before the
 * next one, because on the client side only stream order ties a reply to its call.
 */
using System;
using System.IO;

namespace Sync.Desktop.Core.Thrift.Common.Gen {
    public partial class SyncService {
        public partial class Client : IDisposable, Iface, ISync {

            #region ISync Members

            /// <summary>
            /// Blocking call. The request is written and flushed before the reply is awaited, so
            /// the two halves must run in this order on the same connection with no other call
            /// between them. Both arguments go into the request's args struct. An exception from
            /// either half reaches the caller unchanged, because nothing here catches it.
            /// </summary>
            public ExplicitPermissionInfo createReadWeblinkWithoutExpirationDateByServerPath(string serverPath, string password)
            {
              send_createReadWeblinkWithoutExpirationDateByServerPath(serverPath, password);
              return recv_createReadWeblinkWithoutExpirationDateByServerPath();
            }

            public void send_createReadWeblinkWithoutExpirationDateByServerPath(string serverPath, string password)
            {
              // The header carries the method name that the Processor looks up in its processMap_,
              // so this literal must match the server's key exactly. The server echoes seqid_ back
              // in its reply header.
              oprot_.WriteMessageBegin(new global::Thrift.Protocol.TMessage("createReadWeblinkWithoutExpirationDateByServerPath", global::Thrift.Protocol.TMessageType.Call, seqid_));
              createReadWeblinkWithoutExpirationDateByServerPath_args args = new createReadWeblinkWithoutExpirationDateByServerPath_args();
              args.ServerPath = serverPath;
              args.Password = password;
              // The args struct is serialised between message begin and message end, which lets
              // the server's handler read it back with a single args.Read call.
              args.Write(oprot_);
              oprot_.WriteMessageEnd();
              // Flushing pushes the request onto the transport. With a buffered transport, the
              // request could otherwise stay local while recv_ blocks waiting for a reply.
              oprot_.Transport.Flush();
            }

            /// <summary>
            /// Reads exactly one reply message from iprot_ and turns it into a return value. Only
            /// the message type is inspected; the name and sequence id in the header are not
            /// compared with the call. It must therefore be the reply to the most recent send_ on
            /// this connection.
            /// </summary>
            public ExplicitPermissionInfo recv_createReadWeblinkWithoutExpirationDateByServerPath()
            {
              global::Thrift.Protocol.TMessage msg = iprot_.ReadMessageBegin();
              // An Exception-type message carries a TApplicationException instead of a result
              // struct, such as the UnknownMethod or InternalError exceptions the Processor
              // writes. The message end is still read before throwing, so the stream stays aligned
              // for the next call.
              if (msg.Type == global::Thrift.Protocol.TMessageType.Exception) {
                global::Thrift.TApplicationException x = global::Thrift.TApplicationException.Read(iprot_);
                iprot_.ReadMessageEnd();
                throw x;
              }
              // The result struct works like a union: its Read records in __isset which field the
              // server filled.
              createReadWeblinkWithoutExpirationDateByServerPath_result result = new createReadWeblinkWithoutExpirationDateByServerPath_result();
              result.Read(iprot_);
              iprot_.ReadMessageEnd();
              // For example, when the server set Success to the created link, this returns it.
              // When the server set no field, control falls through to the MissingResult
              // exception.
              if (result.__isset.success) {
                return result.Success;
              }
              // Reached when the reply parsed but marked no success value. The caller gets a
              // MissingResult exception rather than a default return value.
              throw new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.MissingResult, "createReadWeblinkWithoutExpirationDateByServerPath failed: unknown result");
            }

            public OfficePluginConfiguration getOfficePluginConfiguration()
            {
              send_getOfficePluginConfiguration();
              return recv_getOfficePluginConfiguration();
            }

            public void send_getOfficePluginConfiguration()
            {
              oprot_.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getOfficePluginConfiguration", global::Thrift.Protocol.TMessageType.Call, seqid_));
              // The args struct has no fields but is still written, so the request carries the
              // struct body that the Processor side either reads or skips.
              getOfficePluginConfiguration_args args = new getOfficePluginConfiguration_args();
              args.Write(oprot_);
              oprot_.WriteMessageEnd();
              oprot_.Transport.Flush();
            }

            public OfficePluginConfiguration recv_getOfficePluginConfiguration()
            {
              global::Thrift.Protocol.TMessage msg = iprot_.ReadMessageBegin();
              if (msg.Type == global::Thrift.Protocol.TMessageType.Exception) {
                global::Thrift.TApplicationException x = global::Thrift.TApplicationException.Read(iprot_);
                iprot_.ReadMessageEnd();
                throw x;
              }
              getOfficePluginConfiguration_result result = new getOfficePluginConfiguration_result();
              result.Read(iprot_);
              iprot_.ReadMessageEnd();
              if (result.__isset.success) {
                return result.Success;
              }
              throw new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.MissingResult, "getOfficePluginConfiguration failed: unknown result");
            }

            /// <summary>
            /// Fetches the Outlook plugin settings through the same send-then-receive pair. It
            /// shares oprot_, iprot_ and seqid_ with every other call on this Client, so calls from
            /// different threads must not interleave on one instance.
            /// </summary>
            public OutlookPluginConfiguration getOutlookPluginConfiguration()
            {
              send_getOutlookPluginConfiguration();
              return recv_getOutlookPluginConfiguration();
            }

            public void send_getOutlookPluginConfiguration()
            {
              oprot_.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getOutlookPluginConfiguration", global::Thrift.Protocol.TMessageType.Call, seqid_));
              getOutlookPluginConfiguration_args args = new getOutlookPluginConfiguration_args();
              args.Write(oprot_);
              oprot_.WriteMessageEnd();
              oprot_.Transport.Flush();
            }

            public OutlookPluginConfiguration recv_getOutlookPluginConfiguration()
            {
              global::Thrift.Protocol.TMessage msg = iprot_.ReadMessageBegin();
              if (msg.Type == global::Thrift.Protocol.TMessageType.Exception) {
                global::Thrift.TApplicationException x = global::Thrift.TApplicationException.Read(iprot_);
                iprot_.ReadMessageEnd();
                throw x;
              }
              getOutlookPluginConfiguration_result result = new getOutlookPluginConfiguration_result();
              result.Read(iprot_);
              iprot_.ReadMessageEnd();
              if (result.__isset.success) {
                return result.Success;
              }
              throw new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.MissingResult, "getOutlookPluginConfiguration failed: unknown result");
            }

            /// <summary>
            /// Returns nothing on success. Failure surfaces only as one of the exceptions that
            /// recv_ rethrows from the reply.
            /// </summary>
            public void setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview(FolderPolicyRuleSet folderRuleSet)
            {
              send_setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview(folderRuleSet);
              recv_setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview();
            }

            public void send_setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview(FolderPolicyRuleSet folderRuleSet)
            {
              oprot_.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview", global::Thrift.Protocol.TMessageType.Call, seqid_));
              setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview_args args = new setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview_args();
              args.FolderRuleSet = folderRuleSet;
              args.Write(oprot_);
              oprot_.WriteMessageEnd();
              oprot_.Transport.Flush();
            }

            /// <summary>
            /// With a void result there is no success field to check. A result with none of its
            /// exception fields set means the server completed the call.
            /// </summary>
            public void recv_setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview()
            {
              global::Thrift.Protocol.TMessage msg = iprot_.ReadMessageBegin();
              if (msg.Type == global::Thrift.Protocol.TMessageType.Exception) {
                global::Thrift.TApplicationException x = global::Thrift.TApplicationException.Read(iprot_);
                iprot_.ReadMessageEnd();
                throw x;
              }
              setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview_result result = new setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview_result();
              result.Read(iprot_);
              iprot_.ReadMessageEnd();
              // The result can name up to three declared exceptions. They are checked in a fixed
              // order and only the first one set is thrown. If a reply carried both
              // couldNotCreateMapping and operationFailed, the caller would see only the mapping
              // error.
              if (result.__isset.couldNotCreateMapping) {
                throw result.CouldNotCreateMapping;
              }
              if (result.__isset.couldNotRemoveMapping) {
                throw result.CouldNotRemoveMapping;
              }
              if (result.__isset.operationFailed) {
                throw result.OperationFailed;
              }
              // No exception field was set, so the operation succeeded and the method returns
              // normally.
              return;
            }

            /// <summary>
            /// Returns the URL string as the server sent it; this stub does no parsing.
            /// </summary>
            public string getDiagnosticServiceUrl()
            {
              send_getDiagnosticServiceUrl();
              return recv_getDiagnosticServiceUrl();
            }

            public void send_getDiagnosticServiceUrl()
            {
              oprot_.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getDiagnosticServiceUrl", global::Thrift.Protocol.TMessageType.Call, seqid_));
              getDiagnosticServiceUrl_args args = new getDiagnosticServiceUrl_args();
              args.Write(oprot_);
              oprot_.WriteMessageEnd();
              oprot_.Transport.Flush();
            }

            /// <summary>
            /// Uses the same reply handling as the other value-returning calls: check for an
            /// Exception message, then for the success field, then throw MissingResult.
            /// </summary>
            public string recv_getDiagnosticServiceUrl()
            {
              global::Thrift.Protocol.TMessage msg = iprot_.ReadMessageBegin();
              if (msg.Type == global::Thrift.Protocol.TMessageType.Exception) {
                global::Thrift.TApplicationException x = global::Thrift.TApplicationException.Read(iprot_);
                iprot_.ReadMessageEnd();
                throw x;
              }
              getDiagnosticServiceUrl_result result = new getDiagnosticServiceUrl_result();
              result.Read(iprot_);
              iprot_.ReadMessageEnd();
              if (result.__isset.success) {
                return result.Success;
              }
              throw new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.MissingResult, "getDiagnosticServiceUrl failed: unknown result");
            }

        #endregion
        }
        public partial class Processor : global::Thrift.TProcessor {

            /// <summary>
            /// Engine implementation that every handler forwards to. It is set once in the
            /// constructor and used for every request this processor handles.
            /// </summary>
            private ISync iface_;
            /// <summary>
            /// Maps the method name from a message header to its handler. It is protected, so other
            /// parts of the partial class or derived types can add or replace entries. Lookups use
            /// the default case-sensitive string comparison.
            /// </summary>
            protected System.Collections.Generic.Dictionary<string, ProcessFunction> processMap_ = new System.Collections.Generic.Dictionary<string, ProcessFunction>();

            /// <summary>
            /// Registers one handler per supported method name. Assigning through the indexer means
            /// a repeated name would replace the earlier handler instead of throwing. Keys must
            /// match the names clients write in their headers; for instance, the Client above sends
            /// getDiagnosticServiceUrl, which is registered at the end of this list.
            /// </summary>
            public Processor(ISync iface)
            {
              iface_ = iface;
              processMap_["getClientID"] = getClientID_Process;
              processMap_["enableSync"] = enableSync_Process;
              processMap_["disableSync"] = disableSync_Process;
              processMap_["isSyncing"] = isSyncing_Process;
              processMap_["getShellItemInfo"] = getShellItemInfo_Process;
              processMap_["getShellItemPageUrl"] = getShellItemPageUrl_Process;
              processMap_["getSyncFolder"] = getSyncFolder_Process;
              processMap_["setFilesEditorInfo"] = setFilesEditorInfo_Process;
              processMap_["stopInternalSharing"] = stopInternalSharing_Process;
              processMap_["leaveInternalShare"] = leaveInternalShare_Process;
              processMap_["lockServerFile"] = lockServerFile_Process;
              processMap_["unlockServerFile"] = unlockServerFile_Process;
              processMap_["requestUnlockServerFile"] = requestUnlockServerFile_Process;
              processMap_["getFileSyncInfo"] = getFileSyncInfo_Process;
              processMap_["getServerFileVersions"] = getServerFileVersions_Process;
              processMap_["getItemSharingState"] = getItemSharingState_Process;
              processMap_["beginDownloadFileVersion"] = beginDownloadFileVersion_Process;
              processMap_["getFileTransferInfo"] = getFileTransferInfo_Process;
              processMap_["createServerFolderForMailMessageAttachments"] = createServerFolderForMailMessageAttachments_Process;
              processMap_["beginUploadMailAttachment"] = beginUploadMailAttachment_Process;
              processMap_["getFolderPolicyRuleSet"] = getFolderPolicyRuleSet_Process;
              processMap_["setEffectiveFolderPolicyRuleSetAndMarkAdminPolicyAsReviewed"] = setEffectiveFolderPolicyRuleSetAndMarkAdminPolicyAsReviewed_Process;
              processMap_["getSchedulePolicyRuleSet"] = getSchedulePolicyRuleSet_Process;
              processMap_["isPolicyReviewNeeded"] = isPolicyReviewNeeded_Process;
              processMap_["enableTopLevelFolderSync"] = enableTopLevelFolderSync_Process;
              processMap_["disableTopLevelFolderSync"] = disableTopLevelFolderSync_Process;
              processMap_["enableItemSyncByLocalPath"] = enableItemSyncByLocalPath_Process;
              processMap_["disableItemSyncByLocalPath"] = disableItemSyncByLocalPath_Process;
              processMap_["changeSelectiveSyncSettingsByEffectiveServerPaths"] = changeSelectiveSyncSettingsByEffectiveServerPaths_Process;
              processMap_["changeSyncFolderLocation"] = changeSyncFolderLocation_Process;
              processMap_["validateSyncFolderLocation"] = validateSyncFolderLocation_Process;
              processMap_["getSyncProgress"] = getSyncProgress_Process;
              processMap_["getBrowseSyncFolderUrl"] = getBrowseSyncFolderUrl_Process;
              processMap_["getShowFeedbackFormUrl"] = getShowFeedbackFormUrl_Process;
              processMap_["getWebCommandUrl"] = getWebCommandUrl_Process;
              processMap_["getMappings"] = getMappings_Process;
              processMap_["createMapping"] = createMapping_Process;
              processMap_["removeMapping"] = removeMapping_Process;
              processMap_["getAvailableForMappingFolders"] = getAvailableForMappingFolders_Process;
              processMap_["getItemInfoByLocalPath"] = getItemInfoByLocalPath_Process;
              processMap_["getExcludedByPolicyItemsToDisplay"] = getExcludedByPolicyItemsToDisplay_Process;
              processMap_["linkSharedFolder"] = linkSharedFolder_Process;
              processMap_["createReadWeblinkWithMaxExpirationPeriodByLocalPath"] = createReadWeblinkWithMaxExpirationPeriodByLocalPath_Process;
              processMap_["getTopLevelFolders"] = getTopLevelFolders_Process;
              processMap_["setReadWeblinkPasswordByLocalPathAndLinkId"] = setReadWeblinkPasswordByLocalPathAndLinkId_Process;
              processMap_["getReadWeblinksByLocalPath"] = getReadWeblinksByLocalPath_Process;
              processMap_["createReadWeblinkWithoutExpirationDateByServerPath"] = createReadWeblinkWithoutExpirationDateByServerPath_Process;
              processMap_["getOfficePluginConfiguration"] = getOfficePluginConfiguration_Process;
              processMap_["getOutlookPluginConfiguration"] = getOutlookPluginConfiguration_Process;
              processMap_["setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview"] = setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview_Process;
              processMap_["getDiagnosticServiceUrl"] = getDiagnosticServiceUrl_Process;
            }

            /// <summary>
            /// Handles one request per call. It returns true when the connection can go on serving,
            /// and false when reading or writing raised an IOException.
            /// </summary>
            public bool Process(global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
            {
              try
              {
                // Only the header is read here; the chosen handler reads the args body and the
                // message end itself.
                global::Thrift.Protocol.TMessage msg = iprot.ReadMessageBegin();
                ProcessFunction fn;
                // TryGetValue leaves fn null when the name is not registered, which is what the
                // check below relies on.
                processMap_.TryGetValue(msg.Name, out fn);
                if (fn == null) {
                  // The args body of an unknown call is skipped as a struct, so the next request
                  // starts at the right place in the stream.
                  global::Thrift.Protocol.TProtocolUtil.Skip(iprot, global::Thrift.Protocol.TType.Struct);
                  iprot.ReadMessageEnd();
                  // The error reply reuses the incoming name and sequence id. The client side
                  // turns it into a thrown TApplicationException when it reads an Exception-type
                  // message.
                  global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.UnknownMethod, "Invalid method name: '" + msg.Name + "'");
                  oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage(msg.Name, global::Thrift.Protocol.TMessageType.Exception, msg.SeqID));
                  x.Write(oprot);
                  oprot.WriteMessageEnd();
                  oprot.Transport.Flush();
                  // An unknown method gets an answer rather than ending the connection, so the
                  // caller can keep using it.
                  return true;
                }
                // The handler owns the rest of the exchange: reading the args, calling the engine,
                // and writing and flushing the reply.
                fn(msg.SeqID, iprot, oprot);
              }
              catch (IOException)
              {
                // An IOException from the protocol or a handler ends processing for this
                // connection. Other exception types are not caught here and leave the method.
                return false;
              }
              return true;
            }

            /// <summary>
            /// Shows the pattern every _Process method follows. It reads the args and the message
            /// end first, calls the engine, then writes exactly one reply. Exceptions the method
            /// declares become fields of a normal Reply; anything else becomes an InternalError
            /// Exception message.
            /// </summary>
            public void getClientID_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
            {
              getClientID_args args = new getClientID_args();
              args.Read(iprot);
              // The read finishes before the engine is called, so the input stream already sits at
              // the next request even if the engine call throws.
              iprot.ReadMessageEnd();
              getClientID_result result = new getClientID_result();
              try {
                try {
                  result.Success = iface_.getClientID();
                } catch (OperationFailedException operationFailed) {
                  // A declared OperationFailedException goes back as data in the result and
                  // Success stays unset. The client can then rethrow it as the typed exception.
                  result.OperationFailed = operationFailed;
                }
                // The reply echoes the request's sequence id; a request with seqid 7, for example,
                // gets a Reply header with seqid 7.
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getClientID", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
                result.Write(oprot);
              } catch (global::Thrift.Transport.TTransportException) {
                // Transport failures are rethrown because the connection can no longer carry a
                // reply. They then reach Process.
                throw;
              } catch (Exception ex) {
                // Any other exception, including engine failures the method does not declare, is
                // logged to standard error.
                Console.Error.WriteLine("Error occurred in processor:");
                Console.Error.WriteLine(ex.ToString());
                // Only a generic message goes back to the caller; the exception text stays in the
                // local log.
                global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getClientID", global::Thrift.Protocol.TMessageType.Exception, seqid));
                x.Write(oprot);
              }
              // Runs on both the Reply path and the Exception path, so every request ends with one
              // completed, flushed message.
              oprot.WriteMessageEnd();
              oprot.Transport.Flush();
            }

            /// <summary>
            /// Void engine call. On success the result carries no field, which the client reads as
            /// a normal return.
            /// </summary>
            public void enableSync_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
            {
              enableSync_args args = new enableSync_args();
              args.Read(iprot);
              iprot.ReadMessageEnd();
              enableSync_result result = new enableSync_result();
              try {
                try {
                  iface_.enableSync();
                } catch (OperationFailedException operationFailed) {
                  result.OperationFailed = operationFailed;
                }
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("enableSync", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
                result.Write(oprot);
              } catch (global::Thrift.Transport.TTransportException) {
                throw;
              } catch (Exception ex) {
                Console.Error.WriteLine("Error occurred in processor:");
                Console.Error.WriteLine(ex.ToString());
                global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("enableSync", global::Thrift.Protocol.TMessageType.Exception, seqid));
                x.Write(oprot);
              }
              oprot.WriteMessageEnd();
              oprot.Transport.Flush();
            }

            /// <summary>
            /// Mirrors enableSync_Process; only the engine method and the name in the reply header
            /// differ.
            /// </summary>
            public void disableSync_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
            {
              disableSync_args args = new disableSync_args();
              args.Read(iprot);
              iprot.ReadMessageEnd();
              disableSync_result result = new disableSync_result();
              try {
                try {
                  iface_.disableSync();
                } catch (OperationFailedException operationFailed) {
                  result.OperationFailed = operationFailed;
                }
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("disableSync", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
                result.Write(oprot);
              } catch (global::Thrift.Transport.TTransportException) {
                throw;
              } catch (Exception ex) {
                Console.Error.WriteLine("Error occurred in processor:");
                Console.Error.WriteLine(ex.ToString());
                global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("disableSync", global::Thrift.Protocol.TMessageType.Exception, seqid));
                x.Write(oprot);
              }
              oprot.WriteMessageEnd();
              oprot.Transport.Flush();
            }

            /// <summary>
            /// Puts the engine's boolean into Success. If the engine throws
            /// OperationFailedException, Success stays unset and the exception field is written
            /// instead.
            /// </summary>
            public void isSyncing_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
            {
              isSyncing_args args = new isSyncing_args();
              args.Read(iprot);
              iprot.ReadMessageEnd();
              isSyncing_result result = new isSyncing_result();
              try {
                try {
                  result.Success = iface_.isSyncing();
                } catch (OperationFailedException operationFailed) {
                  result.OperationFailed = operationFailed;
                }
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("isSyncing", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
                result.Write(oprot);
              } catch (global::Thrift.Transport.TTransportException) {
                throw;
              } catch (Exception ex) {
                Console.Error.WriteLine("Error occurred in processor:");
                Console.Error.WriteLine(ex.ToString());
                global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("isSyncing", global::Thrift.Protocol.TMessageType.Exception, seqid));
                x.Write(oprot);
              }
              oprot.WriteMessageEnd();
              oprot.Transport.Flush();
            }

            public void getShellItemInfo_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
            {
              getShellItemInfo_args args = new getShellItemInfo_args();
              args.Read(iprot);
              iprot.ReadMessageEnd();
              getShellItemInfo_result result = new getShellItemInfo_result();
              try {
                try {
                  // The local path read from the args is passed to the engine unchanged.
                  result.Success = iface_.getShellItemInfo(args.LocalPath);
                } catch (OperationFailedException operationFailed) {
                  result.OperationFailed = operationFailed;
                }
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getShellItemInfo", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
                result.Write(oprot);
              } catch (global::Thrift.Transport.TTransportException) {
                throw;
              } catch (Exception ex) {
                Console.Error.WriteLine("Error occurred in processor:");
                Console.Error.WriteLine(ex.ToString());
                global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getShellItemInfo", global::Thrift.Protocol.TMessageType.Exception, seqid));
                x.Write(oprot);
              }
              oprot.WriteMessageEnd();
              oprot.Transport.Flush();
            }

            public void getShellItemPageUrl_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
            {
              getShellItemPageUrl_args args = new getShellItemPageUrl_args();
              args.Read(iprot);
              iprot.ReadMessageEnd();
              getShellItemPageUrl_result result = new getShellItemPageUrl_result();
              try {
                try {
                  // Both the path and the action come from the args struct read above and go to
                  // the engine in that order.
                  result.Success = iface_.getShellItemPageUrl(args.LocalPath, args.Action);
                } catch (OperationFailedException operationFailed) {
                  result.OperationFailed = operationFailed;
                }
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getShellItemPageUrl", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
                result.Write(oprot);
              } catch (global::Thrift.Transport.TTransportException) {
                throw;
              } catch (Exception ex) {
                Console.Error.WriteLine("Error occurred in processor:");
                Console.Error.WriteLine(ex.ToString());
                global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getShellItemPageUrl", global::Thrift.Protocol.TMessageType.Exception, seqid));
                x.Write(oprot);
              }
              oprot.WriteMessageEnd();
              oprot.Transport.Flush();
            }

            /// <summary>
            /// Parameterless getter with the same reply handling as getClientID_Process.
            /// </summary>
            public void getSyncFolder_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
            {
              getSyncFolder_args args = new getSyncFolder_args();
              args.Read(iprot);
              iprot.ReadMessageEnd();
              getSyncFolder_result result = new getSyncFolder_result();
              try {
                try {
                  result.Success = iface_.getSyncFolder();
                } catch (OperationFailedException operationFailed) {
                  result.OperationFailed = operationFailed;
                }
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getSyncFolder", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
                result.Write(oprot);
              } catch (global::Thrift.Transport.TTransportException) {
                throw;
              } catch (Exception ex) {
                Console.Error.WriteLine("Error occurred in processor:");
                Console.Error.WriteLine(ex.ToString());
                global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("getSyncFolder", global::Thrift.Protocol.TMessageType.Exception, seqid));
                x.Write(oprot);
              }
              oprot.WriteMessageEnd();
              oprot.Transport.Flush();
            }

            /// <summary>
            /// Declares no exceptions, so there is no inner try. Any failure from the engine other
            /// than a TTransportException is logged and returned to the caller as InternalError.
            /// </summary>
            public void setFilesEditorInfo_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
            {
              setFilesEditorInfo_args args = new setFilesEditorInfo_args();
              args.Read(iprot);
              iprot.ReadMessageEnd();
              setFilesEditorInfo_result result = new setFilesEditorInfo_result();
              try {
                iface_.setFilesEditorInfo(args.Infos);
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setFilesEditorInfo", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
                result.Write(oprot);
              } catch (global::Thrift.Transport.TTransportException) {
                throw;
              } catch (Exception ex) {
                Console.Error.WriteLine("Error occurred in processor:");
                Console.Error.WriteLine(ex.ToString());
                global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("setFilesEditorInfo", global::Thrift.Protocol.TMessageType.Exception, seqid));
                x.Write(oprot);
              }
              oprot.WriteMessageEnd();
              oprot.Transport.Flush();
            }

            /// <summary>
            /// Can report two declared failures, each in its own result field; only the one
            /// actually thrown is set.
            /// </summary>
            public void stopInternalSharing_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
            {
              stopInternalSharing_args args = new stopInternalSharing_args();
              args.Read(iprot);
              iprot.ReadMessageEnd();
              stopInternalSharing_result result = new stopInternalSharing_result();
              try {
                try {
                  iface_.stopInternalSharing(args.LocalPath);
                } catch (NotFoundException notFound) {
                  // NotFoundException has its own clause ahead of OperationFailedException, so the
                  // client receives it through the NotFound field rather than as an operation
                  // failure.
                  result.NotFound = notFound;
                } catch (OperationFailedException operationFailed) {
                  result.OperationFailed = operationFailed;
                }
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("stopInternalSharing", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
                result.Write(oprot);
              } catch (global::Thrift.Transport.TTransportException) {
                throw;
              } catch (Exception ex) {
                Console.Error.WriteLine("Error occurred in processor:");
                Console.Error.WriteLine(ex.ToString());
                global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("stopInternalSharing", global::Thrift.Protocol.TMessageType.Exception, seqid));
                x.Write(oprot);
              }
              oprot.WriteMessageEnd();
              oprot.Transport.Flush();
            }

            /// <summary>
            /// Follows the same two-exception pattern as stopInternalSharing_Process, passing the
            /// local path to leaveInternalShare.
            /// </summary>
            public void leaveInternalShare_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
            {
              leaveInternalShare_args args = new leaveInternalShare_args();
              args.Read(iprot);
              iprot.ReadMessageEnd();
              leaveInternalShare_result result = new leaveInternalShare_result();
              try {
                try {
                  iface_.leaveInternalShare(args.LocalPath);
                } catch (NotFoundException notFound) {
                  result.NotFound = notFound;
                } catch (OperationFailedException operationFailed) {
                  result.OperationFailed = operationFailed;
                }
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("leaveInternalShare", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
                result.Write(oprot);
              } catch (global::Thrift.Transport.TTransportException) {
                throw;
              } catch (Exception ex) {
                Console.Error.WriteLine("Error occurred in processor:");
                Console.Error.WriteLine(ex.ToString());
                global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("leaveInternalShare", global::Thrift.Protocol.TMessageType.Exception, seqid));
                x.Write(oprot);
              }
              oprot.WriteMessageEnd();
              oprot.Transport.Flush();
            }

            /// <summary>
            /// Passes the lock request for the local path to the engine. A missing item and a
            /// failed lock reach the client as separate result fields.
            /// </summary>
            public void lockServerFile_Process(int seqid, global::Thrift.Protocol.TProtocol iprot, global::Thrift.Protocol.TProtocol oprot)
            {
              lockServerFile_args args = new lockServerFile_args();
              args.Read(iprot);
              iprot.ReadMessageEnd();
              lockServerFile_result result = new lockServerFile_result();
              try {
                try {
                  iface_.lockServerFile(args.LocalPath);
                } catch (NotFoundException notFound) {
                  result.NotFound = notFound;
                } catch (OperationFailedException operationFailed) {
                  result.OperationFailed = operationFailed;
                }
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("lockServerFile", global::Thrift.Protocol.TMessageType.Reply, seqid)); 
                result.Write(oprot);
              } catch (global::Thrift.Transport.TTransportException) {
                throw;
              } catch (Exception ex) {
                Console.Error.WriteLine("Error occurred in processor:");
                Console.Error.WriteLine(ex.ToString());
                global::Thrift.TApplicationException x = new global::Thrift.TApplicationException(global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
                oprot.WriteMessageBegin(new global::Thrift.Protocol.TMessage("lockServerFile", global::Thrift.Protocol.TMessageType.Exception, seqid));
                x.Write(oprot);
              }
              // Completes the reply on both paths, as in the other handlers, so the client's recv_
              // step always finds a whole message.
              oprot.WriteMessageEnd();
              oprot.Transport.Flush();
            }
        }
      }
    }
