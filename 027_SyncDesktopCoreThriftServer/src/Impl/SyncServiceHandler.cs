namespace Sync.Desktop.Core.Thrift.Server.Impl
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using AutoMapper;

    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Policies;
    using Sync.Common.Entities.Policies.Rules;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Application;
    using Sync.Desktop.Core.Application.Entities;
    using Sync.Desktop.Core.Application.Entities.Shell;
    using Sync.Desktop.Core.Application.Shell;
    using Sync.Desktop.Core.Common.IO;
    using Sync.Desktop.Core.Common.MappingsValidation;
    using Sync.Desktop.Core.Common.Threading;
    using Sync.Desktop.Core.Configuration;
    using Sync.Desktop.Core.Engine;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.Impl.Services;
    using Sync.Desktop.Core.Items.Queries;
    using Sync.Desktop.Core.Policies;
    using Sync.Desktop.Core.Storage;
    using Sync.Desktop.Core.Thrift.Common.Gen;

    using DTOs = Sync.Desktop.Core.Application.Entities;
    using EditorFileStateInfo = Sync.Desktop.Core.Thrift.Common.Gen.EditorFileStateInfo;
    using ExplicitPermissionInfo = Sync.Desktop.Core.Thrift.Common.Gen.ExplicitPermissionInfo;
    using FileSyncInfo = Sync.Desktop.Core.Thrift.Common.Gen.FileSyncInfo;
    using FileTransferInfo = Sync.Desktop.Core.Thrift.Common.Gen.FileTransferInfo;
    using FileVersions = Sync.Desktop.Core.Thrift.Common.Gen.FileVersions;
    using FolderPolicyRuleSet = Sync.Desktop.Core.Thrift.Common.Gen.FolderPolicyRuleSet;
    using ItemDto = Sync.Desktop.Core.Items.Dto.ItemDto;
    using ItemPageAction = Sync.Desktop.Core.Thrift.Common.Gen.ItemPageAction;
    using ItemVersionState = Sync.Desktop.Core.Items.ItemVersionState;
    using MappedFolderLocalValidationResult = Sync.Desktop.Core.Thrift.Common.Gen.MappedFolderLocalValidationResult;
    using MappingInfo = Sync.Desktop.Core.Thrift.Common.Gen.MappingInfo;
    using NotFoundException = Sync.Desktop.Core.Application.Entities.NotFoundException;
    using OfficePluginConfiguration = Sync.Desktop.Core.Thrift.Common.Gen.OfficePluginConfiguration;
    using OutlookPluginConfiguration = Sync.Desktop.Core.Thrift.Common.Gen.OutlookPluginConfiguration;
    using PolicyType = Sync.Desktop.Core.Thrift.Common.Gen.PolicyType;
    using SchedulePolicyRuleSet = Sync.Desktop.Core.Thrift.Common.Gen.SchedulePolicyRuleSet;
    using SharingState = Sync.Desktop.Core.Thrift.Common.Gen.SharingState;
    using ShellItemInfo = Sync.Desktop.Core.Thrift.Common.Gen.ShellItemInfo;
    using SyncProgress = Sync.Desktop.Core.Thrift.Common.Gen.SyncProgress;
    using TopLevelFoldersName = Sync.Desktop.Core.Thrift.Common.Gen.TopLevelFoldersName;
    using WebCommand = Sync.Desktop.Core.Thrift.Common.Gen.WebCommand;
    using WeblinkLevel = Sync.Common.Entities.Policies.Rules.WeblinkLevel;

    /// <summary>
    /// Represents a Sync Service Handler. 
    /// Provides an interface implementation that handles incoming service requests.
    /// </summary>
    public class SyncServiceHandler : SyncEngineServiceHandlerBase, ISyncServiceHandler
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncServiceHandler"/> class.
        /// </summary>
        /// <param name="processorsProvider">The processors provider.</param>
        public SyncServiceHandler(ISyncServiceHandlerProcessorsProvider processorsProvider)
            : base(processorsProvider)
        {
        }

        #endregion

        #region ISync Members

        /// <summary>
        /// Gets the client ID.
        /// </summary>
        /// <returns>a string, that represents the client ID.</returns>
        public string getClientID()
        {
            return this.Invoke(
                () => this.GetProcessor<IConfigurationManager>().CurrentConfiguration.Client.ClientID.ToString());
        }

        /// <summary>
        /// Enables the synchronization.
        /// </summary>
        public void enableSync()
        {
            this.Invoke(() => this.GetProcessor<ISyncEngineApplicationService>().EnableSync());
        }

        /// <summary>
        /// Disables the synchronization.
        /// </summary>
        public void disableSync()
        {
            this.Invoke(() => this.GetProcessor<ISyncEngineApplicationService>().DisableSync());
        }

        /// <summary>
        /// Returns, true if sync is enabled or paused. Otherwise false.
        /// </summary>
        /// <returns> true if the synchronization is enabled or paused. Otherwise false.
        /// </returns>
        public bool isSyncing()
        {
            return this.Invoke(() => this.GetProcessor<ISyncEngineApplicationService>().IsSyncing);
        }

        /// <summary>
        /// Gets the shell item information.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <returns>a <see cref="ShellItemInfo"/> instance.</returns>
        public ShellItemInfo getShellItemInfo(string localPath)
        {
            return this.Invoke<DTOs.Shell.ShellItemInfo, ShellItemInfo>(() => this.GetProcessor<IShellManager>().GetShellItemInfo(LocalPath.Create(localPath)));
        }

        /// <summary>
        /// Gets the item page URL.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <param name="action">The action.</param>
        /// <returns>a string, that represents the item page URL.</returns>
        public string getShellItemPageUrl(string localPath, ItemPageAction action)
        {
            return this.Invoke(() => this.GetProcessor<IShellManager>().GetShellItemPageUrl(LocalPath.Create(localPath), Mapper.Map<ItemPageAction, DTOs.Shell.ItemPageAction>(action))?.AbsoluteUri ?? string.Empty);
        }

        /// <summary>
        /// Gets the sync folder local path.
        /// </summary>
        /// <returns>a string, that represents the sync folder local path.</returns>
        public string getSyncFolder()
        {
            return this.Invoke(() => this.GetProcessor<IConfigurationManager>().SyncFolderPath);
        }

        /// <summary>
        /// Sets the local file editor info.
        /// </summary>
        /// <param name="infos">The infos.</param>
        public void setFilesEditorInfo(List<EditorFileStateInfo> infos)
        {
            this.Invoke(
                () =>
                this.GetProcessor<IClientFileInfoManager>().UpdateEditorFileStates(
                    infos.Select(Mapper.Map<EditorFileStateInfo, DTOs.EditorFileStateInfo>).ToList()));
        }

        /// <summary>
        /// Stops the internal share.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        public void stopInternalSharing(string localPath)
        {
            this.Invoke(
                () =>
                    {
                        var folder = this.GetItem<FolderDto>(localPath);
                        this.GetProcessor<ISharingManager>().StopInternalSharing(folder.PathMapping.ServerPath);
                    });
        }

        /// <summary>
        /// Leaves the internal share.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        public void leaveInternalShare(string localPath)
        {
            this.Invoke(
                () =>
                    {
                        var folder = this.GetItem<FolderDto>(localPath);
                        this.GetProcessor<ISharingManager>().LeaveInternalShare(folder.PathMapping.ServerPath, folder.LinkPath);
                    });
        }

        /// <summary>
        /// Locks the server file.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        public void lockServerFile(string localPath)
        {
            this.Invoke(
                () =>
                    {
                        var file = this.GetItem<FileDto>(localPath);
                        this.GetProcessor<IFileManager>().LockFile(file.PathMapping.ServerPath, file.ServerFileSpacePath);
                    });
        }

        /// <summary>
        /// Unlocks the server file.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        public void unlockServerFile(string localPath)
        {
            this.Invoke(
                () =>
                    {
                        var file = this.GetItem<FileDto>(localPath);
                        this.GetProcessor<IFileManager>().UnlockFile(file.PathMapping.ServerPath, file.ServerFileSpacePath);
                    });
        }

        /// <summary>
        /// Requests the unlocking of the server file.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        public void requestUnlockServerFile(string localPath)
        {
            this.Invoke(
                () =>
                    {
                        var file = this.GetItem<FileDto>(localPath);
                        this.GetProcessor<IFileManager>().RequestFileUnlock(file.PathMapping.ServerPath, file.ServerFileSpacePath);
                    });
        }

        /// <summary>
        /// Gets the file synchronization info.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <param name="includeCoeditors">If true, the Coeditors will be included.</param>
        /// <returns>a <see cref="FileSyncInfo"/> instance.</returns>
        public FileSyncInfo getFileSyncInfo(string localPath, bool includeCoeditors)
        {
            return this.Invoke<DTOs.FileSyncInfo, FileSyncInfo>(() => this.GetProcessor<IShellManager>().GetFileSyncInfo(LocalPath.Create(localPath), includeCoeditors));
        }

        /// <summary>
        /// Gets the file versions.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <param name="maxVersionsCount">The max versions count.</param>
        /// <returns>a <see cref="FileVersions"/> instance.</returns>
        public FileVersions getServerFileVersions(string localPath, int maxVersionsCount)
        {
            return this.Invoke<DTOs.FileVersions, FileVersions>(() => this.GetProcessor<IFileVersionsProvider>().GetByLocalPath(LocalPath.Create(localPath), maxVersionsCount));
        }

        /// <summary>
        /// Gets the state of the item sharing.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <returns>a <see cref="SharingState"/> instance, that represents the sharing state for a given local path.</returns>
        public SharingState getItemSharingState(string localPath)
        {
            return this.Invoke<DTOs.Shell.SharingState, SharingState>(() => this.GetProcessor<IShellManager>().GetSharingState(LocalPath.Create(localPath)));
        }

        /// <summary>
        /// Begins the downloads a given file version.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <param name="size">The file size.</param>
        /// <param name="hash">The file hash.</param>
        /// <returns>a <see cref="FileTransferInfo"/> instance, that represents information about the file transfer.</returns>
        public FileTransferInfo beginDownloadFileVersion(string localPath, long size, string hash)
        {
            return this.Invoke<DTOs.FileTransferInfo, FileTransferInfo>(() =>
                {
                    var file = this.GetItem<FileDto>(localPath);
                    var tempFileName = LocalPath.Create(this.GetProcessor<IFileSystem>().GetTempPath()).Append(Guid.NewGuid().ToUpperString() + System.IO.Path.GetExtension(localPath));
                    var parameters = new FileDownloadParameters(file.PathMapping.ServerPath, tempFileName, size, FileHash.CreateFromString(hash), true, 0L, string.Empty);
                    return ConvertFileTransferInfo(this.GetProcessor<IFileTransferManager>().BeginDownloadFile(parameters, CancellationToken.None, null));
                });
        }

        /// <summary>
        /// Gets the file transfer info.
        /// </summary>
        /// <param name="transferID">The transfer ID.</param>
        /// <returns>a <see cref="FileTransferInfo"/> instance.</returns>
        public FileTransferInfo getFileTransferInfo(string transferID)
        {
            return this.Invoke<DTOs.FileTransferInfo, FileTransferInfo>(() =>
                {
                    var transfer = this.GetProcessor<IFileTransferManager>().FindFileTransfer(new Guid(transferID));
                    if (transfer == null)
                    {
                        throw new NotFoundException(string.Format("File transfer not found: '{0}'", transferID));
                    }

                    return ConvertFileTransferInfo(transfer);
                });
        }

        /// <summary>
        /// Creates the server folder for mail message attachments.
        /// </summary>
        /// <param name="subject">The mail message subject.</param>
        /// <returns>a string, that represents the server path for the created folder.</returns>
        public string createServerFolderForMailMessageAttachments(string subject)
        {
            return this.Invoke(() => this.GetProcessor<IMailAttachmentManager>().CreateServerFolderForMailMessageAttachments(subject));
        }

        /// <summary>
        /// Begins the upload of a mail attachment.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <param name="serverPath">The server path.</param>
        /// <param name="size">The size.</param>
        /// <param name="hash">The hash.</param>
        /// <param name="lastModifiedDate">The last modified date.</param>
        /// <returns>a <see cref="FileTransferInfo"/> instance.</returns>
        public FileTransferInfo beginUploadMailAttachment(string localPath, string serverPath, long size, string hash, long lastModifiedDate)
        {
            return this.Invoke<DTOs.FileTransferInfo, FileTransferInfo>(() =>
                    this.GetProcessor<IMailAttachmentManager>().BeginUploadMailAttachment(
                        LocalPath.Create(localPath), serverPath, size, FileHash.CreateFromString(hash), Mapper.Map<long, DateTime>(lastModifiedDate)));
        }

        /// <summary>
        /// Gets the folder policy rule set.
        /// </summary>
        /// <param name="policyType">Type of the policy.</param>
        /// <returns>a <see cref="FolderPolicyRuleSet"/> instance.</returns>
        public FolderPolicyRuleSet getFolderPolicyRuleSet(PolicyType policyType)
        {
            return this.Invoke<Sync.Common.Entities.Policies.Rules.FolderPolicyRuleSet, FolderPolicyRuleSet>(() => this.GetProcessor<IPolicyManager>().GetPolicy(Mapper.Map<PolicyType, Sync.Common.Entities.Policies.PolicyType>(policyType)).GetFolderRuleSetCopy());
        }

        /// <summary>
        /// Sets the effective folder policy rule set.
        /// </summary>
        /// <param name="folderRuleSet">The folder rule set.</param>
        /// <remarks>
        /// Mark the admin policy as reviewed the effective policies will be updated.
        /// Thus after that the SDC behaves according to these policies until the new (if any) come from the server.
        /// </remarks>
        public void setEffectiveFolderPolicyRuleSetAndMarkAdminPolicyAsReviewed(FolderPolicyRuleSet folderRuleSet)
        {
            this.Invoke(() =>
                this.GetProcessor<IPolicyManager>().SaveAndApplyFolderPolicy(
                    Mapper.Map<FolderPolicyRuleSet, Sync.Common.Entities.Policies.Rules.FolderPolicyRuleSet>(folderRuleSet), true));
        }

        /// <summary>
        /// Gets the schedule policy rule set.
        /// </summary>
        /// <param name="policyType">Type of the policy.</param>
        /// <returns>a <see cref="SchedulePolicyRuleSet"/> instance.</returns>
        public SchedulePolicyRuleSet getSchedulePolicyRuleSet(PolicyType policyType)
        {
            return this.Invoke<Sync.Common.Entities.Policies.Rules.SchedulePolicyRuleSet, SchedulePolicyRuleSet>(() => this.GetProcessor<IPolicyManager>().GetPolicy(Mapper.Map<PolicyType, Sync.Common.Entities.Policies.PolicyType>(policyType)).GetScheduleRuleSetCopy());
        }

        /// <summary>
        /// Determines whether policy review is needed.
        /// </summary>
        /// <returns>a boolean, that indicates whether policy review is needed.</returns>
        public bool isPolicyReviewNeeded()
        {
            return this.Invoke(() => this.GetProcessor<IPolicyManager>().NeedPolicyReview);
        }

        /// <summary>
        /// Enables the top level folder sync.
        /// </summary>
        /// <param name="topLevelFolderName">Name of the top level folder.</param>
        public void enableTopLevelFolderSync(TopLevelFoldersName topLevelFolderName)
        {
            this.Invoke(() => this.SetTopLevelFolderSyncSettings(Mapper.Map<TopLevelFoldersName, Sync.Common.Entities.FileSystem.TopLevelFoldersName>(topLevelFolderName), true));
        }

        /// <summary>
        /// Disables the top level folder sync.
        /// </summary>
        /// <param name="topLevelFolderName">Name of the top level folder.</param>
        public void disableTopLevelFolderSync(TopLevelFoldersName topLevelFolderName)
        {
            this.Invoke(() => this.SetTopLevelFolderSyncSettings(Mapper.Map<TopLevelFoldersName, Sync.Common.Entities.FileSystem.TopLevelFoldersName>(topLevelFolderName), false));
        }

        /// <summary>
        /// Enables the item sync by its local path.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        public void enableItemSyncByLocalPath(string localPath)
        {
            this.Invoke(() =>
                {
                    var item = this.GetItemForSelectiveSyncSettingsChange(localPath);
                    this.GetProcessor<IItemManager>().ChangeSelectiveSyncSettings(item.PathMapping.ServerPath, item.ServerFileSpacePath, SelectiveSyncState.Selected);
                });
        }

        /// <summary>
        /// Disables the item sync by its local path.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        public void disableItemSyncByLocalPath(string localPath)
        {
            this.Invoke(() =>
                {
                    var item = this.GetItemForSelectiveSyncSettingsChange(localPath);
                    this.GetProcessor<IItemManager>().ChangeSelectiveSyncSettings(item.PathMapping.ServerPath, item.ServerFileSpacePath, SelectiveSyncState.Unselected);
                });
        }

        /// <summary>
        /// Changes the selective synchronization settings.
        /// </summary>
        /// <param name="itemsToChange">The items to change.</param>
        public void changeSelectiveSyncSettingsByEffectiveServerPaths(Dictionary<string, bool> itemsToChange)
        {
            this.Invoke(() =>
                {
                    var itemsSettings = itemsToChange.ToDictionary(
                        i => new ServerPath(i.Key),
                        i => i.Value ? SelectiveSyncState.Selected : SelectiveSyncState.Unselected);
                    this.GetProcessor<IItemManager>().ChangeSelectiveSyncSettingsByEffectivePaths(itemsSettings);
                });
        }

        /// <summary>
        /// Changes the sync folder location.
        /// </summary>
        /// <param name="newLocalPath">The new local path.</param>
        public void changeSyncFolderLocation(string newLocalPath)
        {
            this.InvokeAsync(() => this.GetProcessor<IRemapService>().Remap(newLocalPath));
        }

        /// <summary>
        /// Validates the sync folder location.
        /// </summary>
        /// <param name="newLocalPath">The new local path.</param>
        /// <returns>a <see cref="MappedFolderLocalValidationResult"/> instance.</returns>
        public MappedFolderLocalValidationResult validateSyncFolderLocation(string newLocalPath)
        {
            return this.Invoke<Sync.Desktop.Core.Common.MappingsValidation.MappedFolderLocalValidationResult, MappedFolderLocalValidationResult>(() => this.GetProcessor<IRemapService>().ValidatePath(newLocalPath));
        }

        /// <summary>
        /// Gets the sync progress.
        /// </summary>
        /// <returns>a <see cref="SyncProgress"/> instance, that represents the sync progress.</returns>
        public SyncProgress getSyncProgress()
        {
            return this.Invoke<DTOs.SyncProgress, SyncProgress>(() => this.GetProcessor<ISyncEngine>().GetSyncProgress());
        }

        /// <summary>
        /// Gets the browse sync folder URL.
        /// </summary>
        /// <returns>a string, that represents the browse sync folder URL.</returns>
        public string getBrowseSyncFolderUrl()
        {
            return this.Invoke(() => this.GetProcessor<ISyncEngineApplicationService>().GetBrowseSyncFolderUrl().AbsoluteUri);
        }

        /// <summary>
        /// Gets the show feedback form URL.
        /// </summary>
        /// <returns>a string, that represents the show feedback form URL.</returns>
        public string getShowFeedbackFormUrl()
        {
            return this.Invoke(() => this.GetProcessor<ISyncEngineApplicationService>().GetShowFeedbackFormUrl().AbsoluteUri);
        }

        /// <summary>
        /// Gets the web command URL.
        /// </summary>
        /// <param name="command">The web command.</param>
        /// <returns>a string, that represents the web command URL.</returns>
        public string getWebCommandUrl(WebCommand command)
        {
            return this.Invoke(() => this.GetProcessor<ISyncEngineApplicationService>().GetWebCommandUrl(Mapper.Map<WebCommand, DTOs.WebCommand>(command)).AbsoluteUri);
        }

        /// <summary>
        /// Gets the mappings.
        /// </summary>
        /// <returns>a list of <see cref="MappingInfo" /> instances.</returns>
        public List<MappingInfo> getMappings()
        {
            return this.Invoke<List<DTOs.MappingInfo>, List<MappingInfo>>(this.GetMappingInfos);
        }

        /// <summary>
        /// Creates a folder mapping.
        /// </summary>
        /// <param name="mapping">The mapping.</param>
        public void createMapping(MappingInfo mapping)
        {
            this.Invoke(() =>
                {
                    var createMappingInfo = Mapper.Map<MappingInfo, DTOs.MappingInfo>(mapping);

                    var itemManager = this.GetProcessor<IItemManager>();
                    using (itemManager.AcquireLock(LockMode.Exclusive))
                    {
                        var validationResult = this.GetProcessor<IMappingValidator>().ValidateMappingCreation(
                            createMappingInfo.LocalPath,
                            new ServerPath(
                                this.GetProcessor<IConfigurationManager>().CurrentConfiguration.User.UserID,
                                createMappingInfo.RelativeEffectiveServerFolderPath));

                        if (!validationResult.IsSuccessful)
                        {
                            throw validationResult.ValidationError;
                        }
                            
                        itemManager.AddMapping(createMappingInfo.LocalPath, new ServerPath(
                                this.GetProcessor<IConfigurationManager>().CurrentConfiguration.User.UserID, 
                                createMappingInfo.RelativeEffectiveServerFolderPath));
                    }
                });
        }

        /// <summary>
        /// Removes a folder mapping.
        /// </summary>
        /// <param name="mapping">The mapping.</param>
        public void removeMapping(MappingInfo mapping)
        {
            this.Invoke(() =>
                {
                    var removeMappingInfo = Mapper.Map<MappingInfo, DTOs.MappingInfo>(mapping);
                    var itemManager = this.GetProcessor<IItemManager>();
                    using (itemManager.AcquireLock(LockMode.Exclusive))
                    {
                        var validationResult = this.GetProcessor<IMappingValidator>().ValidateMappingRemoval(
                            removeMappingInfo.LocalPath);

                        if (!validationResult.IsSuccessful)
                        {
                            throw validationResult.ValidationError;
                        }

                        itemManager.MarkMappingForRemoval(LocalPath.Create(mapping.LocalPath));
                    }
                });
        }

        /// <summary>
        /// Gets the available for mapping folders.
        /// </summary>
        /// <returns>a list of strings, that represent the local paths of the possible folder mappings.</returns>
        public List<string> getAvailableForMappingFolders()
        {
            return this.Invoke(() => this.GetProcessor<IItemManager>().GetAvailableForMappingFolders().ToList());
        }

        /// <summary>
        /// Gets the excluded by policy items to display.
        /// </summary>
        /// <returns>a string that represents the comma separated policy excluded extensions.</returns>
        public string getExcludedByPolicyItemsToDisplay()
        {
            return this.Invoke(() => string.Join(",", this.GetProcessor<IPolicyManager>()
                .GetPolicy(Sync.Common.Entities.Policies.PolicyType.SyncBox)
                .GetScheduleRuleSetCopy()
                .GetPolicyRules()
                .SelectMany(rule => rule.Extensions)));
        }

        /// <summary>
        /// Links the shared folder.
        /// </summary>
        /// <param name="serverPath">The server path.</param>
        public void linkSharedFolder(string serverPath)
        {
            this.Invoke(
                () =>
                    {
                        var mappedServerUserFileSpace = this.GetProcessor<IItemManager>().GetTopLevelFolder(Sync.Common.Entities.FileSystem.TopLevelFoldersName.FileSync);
                        this.GetProcessor<ISharingManager>().LinkSharedFolder(Mapper.Map<string, ServerPath>(serverPath), mappedServerUserFileSpace.ServerFileSpacePath);
                    });
        }

        /// <summary>
        /// Gets the top level folders for policy.
        /// </summary>
        /// <param name="policyType">Type of the policy.</param>
        /// <returns>a list of <see cref="TopLevelFolderModel" /> instances.</returns>
        public List<TopLevelFolderModel> getTopLevelFolders(PolicyType policyType)
        {
            return this.Invoke(() => this.GetTopLevelFoldersForPolicy(Mapper.Map<PolicyType, Sync.Common.Entities.Policies.PolicyType>(policyType)));
        }

        /// <summary>
        /// Creates the read weblink with max expiration period by its local path.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <param name="password">The password.</param>
        /// <returns>a <see cref="ExplicitPermissionInfo"/> instance that represents the weblink configuration.</returns>
        public ExplicitPermissionInfo createReadWeblinkWithMaxExpirationPeriodByLocalPath(string localPath, string password)
        {
            return this.Invoke<DTOs.ExplicitPermissionInfo, ExplicitPermissionInfo>(
                () =>
                    {
                        var file = this.GetItem<FileDto>(localPath);
                        return this.GetProcessor<IWeblinksService>().CreateWeblinkWithMaxExpirationDate(file.PathMapping.ServerPath, WeblinkLevel.Read, password);
                    });
        }

        /// <summary>
        /// Creates the read weblink without expiration date by server path.
        /// </summary>
        /// <param name="serverPath">The server path.</param>
        /// <param name="password">The password.</param>
        /// <returns>a <see cref="ExplicitPermissionInfo"/> instance that represents the weblink configuration.</returns>
        public ExplicitPermissionInfo createReadWeblinkWithoutExpirationDateByServerPath(string serverPath, string password)
        {
            return this.Invoke<DTOs.ExplicitPermissionInfo, ExplicitPermissionInfo>(() => this.GetProcessor<IWeblinksService>().CreateWeblinkWithoutExpirationDate(Mapper.Map<string, ServerPath>(serverPath), WeblinkLevel.Read, password));
        }

        /// <summary>
        /// Gets the read weblinks by local path.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <returns>a list of <see cref="ExplicitPermissionInfo"/> instances that represent the weblink configurations.</returns>
        public List<ExplicitPermissionInfo> getReadWeblinksByLocalPath(string localPath)
        {
            return this.Invoke<List<DTOs.ExplicitPermissionInfo>, List<ExplicitPermissionInfo>>(
                () =>
                    {
                        var file = this.GetItem<FileDto>(localPath);
                        return this.GetProcessor<IWeblinksService>().GetExistingWeblinks(file.PathMapping.ServerPath, WeblinkLevel.Read);
                    });
        }

        /// <summary>
        /// Sets the read weblink password by local path and link id.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <param name="weblinkId">The weblink id.</param>
        /// <param name="password">The password.</param>
        /// <returns>a <see cref="ExplicitPermissionInfo"/> instance that represents the weblink configuration.</returns>
        public ExplicitPermissionInfo setReadWeblinkPasswordByLocalPathAndLinkId(string localPath, string weblinkId, string password)
        {
            return this.Invoke<DTOs.ExplicitPermissionInfo, ExplicitPermissionInfo>(
                () =>
                    {
                        var file = this.GetItem<FileDto>(localPath);
                        return this.GetProcessor<IWeblinksService>().SetWeblinkPassword(weblinkId, file.PathMapping.ServerPath, password);
                    });
        }

        /// <summary>
        /// Sets the effective folder policy rule set without admin policy review.
        /// </summary>
        /// <param name="folderRuleSet">The folder rule set.</param>
        /// <remarks>
        /// Do not mark the admin policy as reviewed, but update the effective policies.
        /// Thus after that the SDC behaves according to these policies until the new (if any) come from the server.
        /// </remarks>
        public void setEffectiveFolderPolicyRuleSetWithoutAdminPolicyReview(FolderPolicyRuleSet folderRuleSet)
        {
            this.Invoke(() =>
                this.GetProcessor<IPolicyManager>().SaveAndApplyFolderPolicy(
                    Mapper.Map<FolderPolicyRuleSet, Sync.Common.Entities.Policies.Rules.FolderPolicyRuleSet>(folderRuleSet), false));
        }

        /// <summary>
        /// Gets the diagnostic service URL.
        /// </summary>
        /// <returns>a string, that represents the diagnostic service URL.</returns>
        public string getDiagnosticServiceUrl()
        {
            return this.Invoke(() => this.GetProcessor<IConfigurationManager>().CurrentConfiguration.Service.DiagnosticServiceUri.ToString());
        }

        /// <summary>
        /// Gets the office plugin configuration.
        /// </summary>
        /// <returns>a <see cref="OfficePluginConfiguration"/> instance.</returns>
        public OfficePluginConfiguration getOfficePluginConfiguration()
        {
            return this.Invoke(() => new OfficePluginConfiguration
                {
                    MappedTopLevelFolders = Mapper.Map<List<MappingInfo>>(this.GetMappingInfos()), 
                    DiagnosticServiceUrlBase = this.GetProcessor<IConfigurationManager>().CurrentConfiguration.Service.DiagnosticServiceUri.ToString(), 
                    ClientID = this.GetProcessor<IConfigurationManager>().CurrentConfiguration.Client.ClientID.ToString(),
                    ContactType = Mapper.Map<Sync.Common.Entities.Contacts.ContactType, Thrift.Common.Gen.ContactType>(this.GetProcessor<IConfigurationManager>().CurrentUserType.Value)
                });
        }

        /// <summary>
        /// Gets the outlook plugin configuration.
        /// </summary>
        /// <returns>a <see cref="OutlookPluginConfiguration"/> instance.</returns>
        public OutlookPluginConfiguration getOutlookPluginConfiguration()
        {
            return this.Invoke(() => new OutlookPluginConfiguration
                {
                    DiagnosticServiceUrlBase = this.GetProcessor<IConfigurationManager>().CurrentConfiguration.Service.DiagnosticServiceUri.ToString(),
                    SyncFolderPath = this.GetProcessor<IConfigurationManager>().SyncFolderPath
                });
        }

        /// <summary>
        /// Gets the item information by its local path.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <returns>a <see cref="Thrift.Common.Gen.ItemDto"/> instance.</returns>
        public Thrift.Common.Gen.ItemDto getItemInfoByLocalPath(string localPath)
        {
            return this.Invoke<ItemDto, Thrift.Common.Gen.ItemDto>(() => this.GetItem<ItemDto>(localPath));
        }

        #endregion
        
        /// <summary>
        /// Converts the file transfer info.
        /// </summary>
        /// <param name="fileTransferInfo">The file transfer info.</param>
        /// <returns>a <see cref="DTOs.FileTransferInfo"/> instance.</returns>
        private static DTOs.FileTransferInfo ConvertFileTransferInfo(Sync.Desktop.Core.Storage.FileTransferInfo fileTransferInfo)
        {
            return new DTOs.FileTransferInfo
            {
                ID = fileTransferInfo.ID.ToString(), 
                TargetPath = fileTransferInfo.Parameters.TargetPath.ToString(),
                ProgressPercentage = fileTransferInfo.ProgressPercentage, 
                Status = Mapper.Map<DTOs.FileTransferStatus>(fileTransferInfo.Status)
            };
        }

        /// <summary>
        /// Sets the top level folder sync settings.
        /// </summary>
        /// <param name="isSynced">if set to <c>true</c> the folder will be synchronized.</param>
        /// <param name="topLevelFolderName">The name of the top level folder.</param>
        private void SetTopLevelFolderSyncSettings(Sync.Common.Entities.FileSystem.TopLevelFoldersName topLevelFolderName, bool isSynced)
        {
            var policyManager = this.GetProcessor<IPolicyManager>();
            var folderPolicy = policyManager.GetPolicy(Sync.Common.Entities.Policies.PolicyType.SyncBox).GetFolderRuleSetCopy();
            folderPolicy.SetFolderIsSynced(topLevelFolderName.GetStringValue(), isSynced);
            policyManager.SaveAndApplyFolderPolicy(folderPolicy, false);
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <typeparam name="TDto">The type of the dto.</typeparam>
        /// <param name="localPath">The local path.</param>
        /// <returns>an item that maps to the given paths.</returns>
        private TDto GetItem<TDto>(string localPath) where TDto : ItemDto
        {
            var item = this.GetProcessor<IItemManager>().FindItemMappedLocally(LocalPath.Create(localPath)) as TDto;

            if (item == null)
            {
                throw new NotFoundException("Item not found. Path: '" + localPath + "'.");
            }

            return item;
        }

        /// <summary>
        /// Gets the item for selective synchronization settings change.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <returns>an item that maps to the given local path and can have its Selective Synchronization Settings changed. </returns>
        private ItemDto GetItemForSelectiveSyncSettingsChange(string localPath)
        {
            var itemPath = LocalPath.Create(localPath);
            var query = ItemQueries
                .Create<IItem>()
                .Where(item => item.LocalPath == itemPath && item.ServerVersion.State == ItemVersionState.Actual)
                .BuildWithDefaultOptions();

            var foundItem = this.GetProcessor<IItemManager>()
                .FindItems<IItem>(query)
                .SingleOrDefault();

            if (foundItem == null)
            {
                throw new NotFoundException("Item not found. Path: '" + localPath + "'.");
            }

            return foundItem;
        }

        /// <summary>
        /// Gets the top level folders for policy.
        /// </summary>
        /// <param name="policyType">Type of the policy.</param>
        /// <returns>
        /// a list of <see cref="TopLevelFolderModel"/> instances.
        /// </returns> 
        private List<TopLevelFolderModel> GetTopLevelFoldersForPolicy(Sync.Common.Entities.Policies.PolicyType policyType)
        {
            var isFolderPolicyEnforced = this.GetProcessor<IPolicyManager>().IsRuleTypeEnforcedByAdmin(PolicyRuleType.FolderPolicyRule);
            var topLevelFolderNames = Mapper.Map<List<TopLevelFolderModel>>(this.GetProcessor<ITopLevelFoldersWrappersProvider>().GetSyncableTopLevelFolderWrappers(policyType));
            var topLevelFolderResolver = this.GetProcessor<ITopLevelFolderResolver>();

            topLevelFolderNames.ForEach(model =>
                {
                    model.CanOverridePolicy = model.TopLevelFolderName != TopLevelFoldersName.FileSync && !isFolderPolicyEnforced;
                    model.LocalPath = topLevelFolderResolver.GetUnvalidatedTopLevelFolderLocalPath(Mapper.Map<TopLevelFoldersName, Sync.Common.Entities.FileSystem.TopLevelFoldersName>(model.TopLevelFolderName));
                });

            return topLevelFolderNames;
        }

        /// <summary>
        /// Gets the mapping information.
        /// </summary>
        /// <returns>a list of <see cref="DTOs.MappingInfo"/> instances.</returns>
        private List<DTOs.MappingInfo> GetMappingInfos()
        {
            var itemManager = this.GetProcessor<IItemManager>();

            var folders = itemManager.GetMappings();
            var syncFolder = itemManager.GetTopLevelFolder(Sync.Common.Entities.FileSystem.TopLevelFoldersName.FileSync);

            var foldersResults = folders
                .Select(m => (FolderDto)itemManager.FindMappedItem<ServerPath>(new ServerItemKey(m.ServerPath, m.FileSpacePath, FileSystemEntryType.Folder)))
                .Where(itemDto => itemDto != null);

            return foldersResults.Select(x => new DTOs.MappingInfo
            {
                LocalPath = x.PathMapping.LocalPath,
                RelativeEffectiveServerFolderPath = (x.LinkPath ?? x.PathMapping.ServerPath).Last(),
                IsSyncFolder = syncFolder != null && syncFolder.PathMapping.LocalPath == x.PathMapping.LocalPath
            }).ToList();
        }
    }
}
