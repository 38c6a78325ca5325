/*
 * Registers, once per process, the AutoMapper conversions between the desktop core's domain types
 * and the Gen types used on the Thrift side, along with the scalar conversions those maps rely on.
 * Paths and file hashes travel as strings, dates as Unix timestamps held in a long, and time spans
 * as tick counts, with -1 standing for a missing value in several places. Most entity maps come in
 * pairs, one for each direction. Types without usable setters are rebuilt through their
 * constructors, with nested values converted by further Mapper.Map calls. All maps go into
 * AutoMapper's static Mapper, so EnsureConfigured must run before any of these conversions is
 * requested.
 */
using System;
using System.Linq;
using AutoMapper;
using Sync.Common.Entities;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Policies.Rules;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Application.Entities.Shell;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;
using ServerFileLockInfo = Sync.Desktop.Core.Application.Entities.ServerFileLockInfo;
using ServerPath = Sync.Common.Entities.FileSystem.ServerPath;

namespace Sync.Desktop.Core.Thrift.Common
{
    /// <summary>
    /// Static holder of the one-time setup; it keeps no mapper of its own and only writes into
    /// AutoMapper's global configuration.
    /// </summary>
    public static class MapperConfigurator
    {
        /// <summary>
        /// Lock object that guards registration, so two threads calling EnsureConfigured at the
        /// same time do not both register the maps.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Set only after every map below has been registered; if any registration throws, it stays
        /// false and the next call starts over.
        /// </summary>
        private static bool isConfigured;

        /// <summary>
        /// Callers may invoke this as often as they like; only the first call that completes does
        /// the work.
        /// </summary>
        public static void EnsureConfigured()
        {
            // Fast path once setup is done, so later calls never take the lock.
            if (isConfigured) return;

            lock (SyncRoot)
            {
                // Checked again inside the lock because another thread may have finished the setup
                // while this one was waiting.
                if (isConfigured) return;

                //This is done for all server paths because when we auto generate a client from a C# method that uses the ServerPath entity we only
                //get the string property of that entity not the actual entity. Also when we attempt to call a method that uses the ServerPath entity we will only
                //pass the string and we want it to automatically convert that string to a valid ServerPath entity.
                Mapper.CreateMap<string, ServerPath>().ConvertUsing(x => x == null ? null : new ServerPath(x));
                // Null maps to null in both directions, so an absent path survives the round trip
                // as null.
                Mapper.CreateMap<ServerPath, string>().ConvertUsing((ServerPath x) => x != null ? x.ToString() : null);

                // Local paths follow the same null-preserving rule, but they are built through
                // LocalPath.Create rather than a constructor.
                Mapper.CreateMap<string, LocalPath>().ConvertUsing(x => x == null ? null : LocalPath.Create(x));
                Mapper.CreateMap<LocalPath, string>().ConvertUsing((LocalPath x) => x != null ? x.ToString() : null);

                // Only the inbound direction is registered; outgoing hashes are written with
                // ToString where needed, as in the ItemDto map below.
                Mapper.CreateMap<string, FileHash>().ConvertUsing(x => x == null ? null : FileHash.CreateFromString(x));

                // Dates cross as Unix timestamps held in a long; the arithmetic lives in the
                // DateTimeExtensions helpers.
                Mapper.CreateMap<long, DateTime>().ConvertUsing(DateTimeExtensions.UnixTimeStampToDateTime);
                Mapper.CreateMap<DateTime, long>().ConvertUsing(DateTimeExtensions.DateTimeToUnixTimeStamp);

                // Nullable dates have their own helpers, so how a missing date is encoded in the
                // long is decided there, not here.
                Mapper.CreateMap<long, DateTime?>().ConvertUsing(DateTimeExtensions.UnixTimeStampToDateTimeNullable);
                Mapper.CreateMap<DateTime?, long>().ConvertUsing(DateTimeExtensions.DateTimeToUnixTimeStampNullable);

                // DateTimeOffset.DateTime drops the offset and keeps only the clock time, so the
                // timestamp is computed from that clock time.
                Mapper.CreateMap<DateTimeOffset, long>().ConvertUsing(x => x.DateTime.DateTimeToUnixTimeStamp());
                // The DateTimeOffset constructor takes its offset from the Kind of the DateTime
                // the helper returns: zero for UTC, the machine's local offset otherwise.
                Mapper.CreateMap<long, DateTimeOffset>().ConvertUsing(x => new DateTimeOffset(x.UnixTimeStampToDateTime()));
                
                // -1 marks a missing span on the wire; any other value is a tick count, so
                // 10000000 becomes a span of one second.
                Mapper.CreateMap<long, TimeSpan?>().ConvertUsing(x => x == -1 ? (TimeSpan?)null : new TimeSpan(x));
                // Mirrors the map above: a null span is written as -1, and a span of two seconds
                // as 20000000.
                Mapper.CreateMap<TimeSpan?, long>().ConvertUsing(x => x.HasValue ? x.Value.Ticks : -1L);

                // Non-nullable spans are plain tick counts with no sentinel.
                Mapper.CreateMap<long, TimeSpan>().ConvertUsing(x => new TimeSpan(x));
                Mapper.CreateMap<TimeSpan, long>().ConvertUsing(x => x.Ticks);

#region Entities

                // The Gen types carry an __isset member with no counterpart on the domain side. It
                // is ignored so AutoMapper does not treat it as an unmapped destination member,
                // and the same pattern repeats for the outbound maps below.
                Mapper.CreateMap<ServerFileLockInfo, Gen.ServerFileLockInfo>()
                    .ForMember(obj => obj.__isset, options => options.Ignore());

                Mapper.CreateMap<Gen.ServerFileLockInfo, ServerFileLockInfo>();

                // The same data has different names on each side, Hash on the domain type and
                // FileHash on the Gen type, so the two are linked explicitly in both directions.
                Mapper.CreateMap<FileVersionInfo, Gen.FileVersionInfo>()
                    .ForMember(obj => obj.FileHash, options => options.MapFrom(x => x.Hash))
                    .ForMember(obj => obj.__isset, options => options.Ignore());

                Mapper.CreateMap<Gen.FileVersionInfo, FileVersionInfo>()
                    .ForMember(obj => obj.Hash, options => options.MapFrom(x => x.FileHash));

                Mapper.CreateMap<ItemActions, Gen.ItemActions>()
                    .ForMember(x => x.__isset, options => options.Ignore());

                Mapper.CreateMap<Gen.ItemActions, ItemActions>();

                Mapper.CreateMap<ExplicitPermissionInfo, Gen.ExplicitPermissionInfo>()
                    .ForMember(x => x.__isset, options => options.Ignore());

                // Built through the constructor; the expiration date arrives as a long and goes
                // through the long-to-DateTime? map registered above.
                Mapper.CreateMap<Gen.ExplicitPermissionInfo, ExplicitPermissionInfo>()
                    .ConstructUsing(g => new ExplicitPermissionInfo(g.Id, g.Url, g.Password, g.Path, Mapper.Map<long, DateTime?>(g.ExpirationDate)));

                Mapper.CreateMap<ApplicationStateInfo, Gen.ApplicationStateInfo>()
                    .ForMember(obj => obj.__isset, options => options.Ignore());

                Mapper.CreateMap<Gen.ApplicationStateInfo, ApplicationStateInfo>();

                Mapper.CreateMap<ShellItemInfo, Gen.ShellItemInfo>()
                    .ForMember(obj => obj.__isset, options => options.Ignore());

                Mapper.CreateMap<Gen.ShellItemInfo, ShellItemInfo>();

                Mapper.CreateMap<CoeditorInfo, Gen.CoeditorInfo>()
                    .ForMember(obj => obj.__isset, options => options.Ignore());

                Mapper.CreateMap<Gen.CoeditorInfo, CoeditorInfo>()
                    .ConstructUsing(g => new CoeditorInfo(g.UserName, Mapper.Map<Gen.CoeditorState, CoeditorState>(g.State)));

                Mapper.CreateMap<EditorFileStateInfo, Gen.EditorFileStateInfo>()
                    .ForMember(obj => obj.__isset, options => options.Ignore());

                Mapper.CreateMap<Gen.EditorFileStateInfo, EditorFileStateInfo>();

                Mapper.CreateMap<FileSyncInfo, Gen.FileSyncInfo>()
                    .ForMember(x => x.__isset, options => options.Ignore());

                Mapper.CreateMap<Gen.FileSyncInfo, FileSyncInfo>();

                Mapper.CreateMap<FileTransferInfo, Gen.FileTransferInfo>()
                    .ForMember(x => x.__isset, options => options.Ignore());

                Mapper.CreateMap<Gen.FileTransferInfo, FileTransferInfo>();

                // Nested Mapper.Map calls inside these lambdas are resolved when a conversion
                // runs, not now. That is why this one can rely on the TopLevelFoldersName map
                // registered near the end of this method.
                Mapper.CreateMap<Gen.TopLevelFolderInfo, TopLevelFolderInfo>()
                    .ConstructUsing(g => new TopLevelFolderInfo(Mapper.Map<Gen.TopLevelFoldersName, TopLevelFoldersName>(g.FolderName), g.FolderLocalPath));

                Mapper.CreateMap<TopLevelFolderInfo, Gen.TopLevelFolderInfo>()
                    .ConstructUsing(x => new Gen.TopLevelFolderInfo { FolderName = Mapper.Map<TopLevelFoldersName, Gen.TopLevelFoldersName>(x.FolderName), FolderLocalPath = x.FolderLocalPath});

                Mapper.CreateMap<Gen.CurrentUserInfo, CurrentUserInfo>()
                    .ConstructUsing(g => new CurrentUserInfo(g.UserName, g.DisplayName));

                Mapper.CreateMap<CurrentUserInfo, Gen.CurrentUserInfo>()
                    .ConstructUsing(x => new Gen.CurrentUserInfo { DisplayName = x.DisplayName, UserName = x.UserName });

                Mapper.CreateMap<FileTransferProgress, Gen.FileTransferProgress>()
                    .ForMember(x => x.__isset, options => options.Ignore());

                // The transfer type is always set to Unknown here, whatever the sender had, and
                // the overhead arrives as a tick count.
                Mapper.CreateMap<Gen.FileTransferProgress, FileTransferProgress>()
                    .ConstructUsing(g => new FileTransferProgress(g.RemainingBytes, g.RemainingFiles, g.Speed, FileTransferType.Unknown, new TimeSpan(g.TransferOverhead)));

                Mapper.CreateMap<SyncProgress, Gen.SyncProgress>()
                    .ForMember(x => x.__isset, options => options.Ignore());

                // Both halves go through the FileTransferProgress map above, so each of them also
                // comes back with an Unknown transfer type.
                Mapper.CreateMap<Gen.SyncProgress, SyncProgress>()
                    .ConstructUsing(g => new SyncProgress(Mapper.Map<Gen.FileTransferProgress, FileTransferProgress>(g.Download), Mapper.Map<Gen.FileTransferProgress, FileTransferProgress>(g.Upload)));

                Mapper.CreateMap<Gen.MappingInfo, MappingInfo>();
                Mapper.CreateMap<MappingInfo, Gen.MappingInfo>();

                Mapper.CreateMap<Gen.DiagnosticReportCreationResult, DiagnosticReportCreationResult>();
                Mapper.CreateMap<DiagnosticReportCreationResult, Gen.DiagnosticReportCreationResult>();

                Mapper.CreateMap<Gen.DiagnosticReportInfo, DiagnosticReportInfo>()
                    .ConstructUsing(g => new DiagnosticReportInfo(g.Id, Mapper.Map<Gen.DiagnosticReportStatus, DiagnosticReportStatus>(g.Status), Mapper.Map<Gen.DiagnosticReportCreationResult, DiagnosticReportCreationResult>(g.CreationResult)));

                // ID is turned into text with ToString on the way out; the inbound map passes the
                // Id string straight to the constructor.
                Mapper.CreateMap<DiagnosticReportInfo, Gen.DiagnosticReportInfo>()
                    .ConstructUsing(x => new Gen.DiagnosticReportInfo { Id = x.ID.ToString(), Status = Mapper.Map<DiagnosticReportStatus, Gen.DiagnosticReportStatus>(x.Status), CreationResult = Mapper.Map<DiagnosticReportCreationResult, Gen.DiagnosticReportCreationResult>(x.CreationResult) });

                // The Gen side holds the rules as a dictionary from relative path to synced flag,
                // and each entry becomes one FolderPolicyRule.
                Mapper.CreateMap<Gen.FolderPolicyRuleSet, FolderPolicyRuleSet>()
                    .ConstructUsing(x => new FolderPolicyRuleSet(x.FolderSyncStatus.Select(y => new FolderPolicyRule(y.Key, y.Value))));

                // ToDictionary throws ArgumentException if two rules share a RelativePath, so a
                // rule set can only be sent when each path appears once.
                Mapper.CreateMap<FolderPolicyRuleSet, Gen.FolderPolicyRuleSet>()
                    .ConstructUsing(x => new Gen.FolderPolicyRuleSet { FolderSyncStatus = x.GetPolicyRules().ToDictionary(rule => rule.RelativePath, rule => rule.IsSynced) });

                Mapper.CreateMap<Gen.FolderPolicyRule, FolderPolicyRule>()
                    .ConstructUsing(x => new FolderPolicyRule(x.RelativePath, x.IsSynced));

                Mapper.CreateMap<FolderPolicyRule, Gen.FolderPolicyRule>()
                    .ConstructUsing(x => new Gen.FolderPolicyRule { RelativePath = x.RelativePath, IsSynced = x.IsSynced });

                // The sequences are copied into lists because the Gen type stores lists.
                Mapper.CreateMap<SchedulePolicyRule, Gen.SchedulePolicyRule>()
                    .ConstructUsing(x => new Gen.SchedulePolicyRule { Extensions = x.Extensions.ToList(), Filters = x.Filters.ToList(), Schedule = x.Schedule.ToList() });

                Mapper.CreateMap<Gen.SchedulePolicyRule, SchedulePolicyRule>()
                    .ConstructUsing(x => new SchedulePolicyRule(x.Extensions, x.Filters, x.Schedule));

                // Each rule is converted through the SchedulePolicyRule map just above.
                Mapper.CreateMap<SchedulePolicyRuleSet, Gen.SchedulePolicyRuleSet>()
                    .ConstructUsing(x => new Gen.SchedulePolicyRuleSet{ ScheduleRules = x.GetPolicyRules().Select(Mapper.Map<SchedulePolicyRule, Gen.SchedulePolicyRule>).ToList() });

                Mapper.CreateMap<Gen.SchedulePolicyRuleSet, SchedulePolicyRuleSet>()
                    .ConstructUsing(x => new SchedulePolicyRuleSet(x.ScheduleRules.Select(Mapper.Map<Gen.SchedulePolicyRule, SchedulePolicyRule>)));

                // A missing activity type becomes None and a missing state becomes NotApplicable,
                // so the Gen object always carries a value for both.
                Mapper.CreateMap<ItemActivityHandlerDto, Gen.ItemActivityHandler>()
                    .ConstructUsing(x => new Gen.ItemActivityHandler { IsRunning = x.IsRunning, ActivityType = x.ActivityType.HasValue ? Mapper.Map<ItemActivityType, Gen.ItemActivityType>(x.ActivityType.Value) : Gen.ItemActivityType.None, State = x.State.HasValue ? Mapper.Map<ItemActivityState, Gen.ItemActivityState>(x.State.Value) : Gen.ItemActivityState.NotApplicable });

                // Hand-built because only part of an ItemDto is sent, and what is sent depends on
                // the runtime type and on which versions exist.
                Mapper.CreateMap<ItemDto, Gen.ItemDto>()
                    .ConstructUsing(x =>
                        {
                            var itemDto = new Gen.ItemDto { ItemState = Mapper.Map<ItemState, Gen.ItemState>(x.State) };

                            // Hash fields are filled only for FileDto instances; for other items
                            // they keep whatever a new Gen.ItemDto starts with.
                            if (x is FileDto)
                            {
                                var fileDto = x as FileDto;

                                if (fileDto.LastSyncedVersionHash != null)
                                    itemDto.LastSyncedHash = fileDto.LastSyncedVersionHash.ToString();

                                // Each hash is written only when the whole chain of version,
                                // metadata and hash is non-null; a file with no local version
                                // simply gets no LocalVersionHash.
                                if (fileDto.LocalVersion != null && fileDto.LocalVersion.Metadata != null && fileDto.LocalVersion.Metadata.Hash != null)
                                    itemDto.LocalVersionHash = fileDto.LocalVersion.Metadata.Hash.ToString();

                                if (fileDto.ServerVersion != null && fileDto.ServerVersion.Metadata != null && fileDto.ServerVersion.Metadata.Hash != null)
                                    itemDto.ServerVersionHash = fileDto.ServerVersion.Metadata.Hash.ToString();
                            }

                            // Version states are likewise set only for versions that exist,
                            // through the name-based ItemVersionState map.
                            if (x.LocalVersionBase != null)
                                itemDto.LocalItemVersionState = Mapper.Map<ItemVersionState, Gen.ItemVersionState>(x.LocalVersionBase.State);

                            if (x.ServerVersionBase != null)
                                itemDto.ServerItemVersionState = Mapper.Map<ItemVersionState, Gen.ItemVersionState>(x.ServerVersionBase.State);

                            // The activity is converted through the ItemActivityHandlerDto map
                            // above, which applies its None and NotApplicable defaults.
                            if (x.Activity != null)
                                itemDto.Activity = Mapper.Map<ItemActivityHandlerDto, Gen.ItemActivityHandler>(x.Activity);

                            return itemDto;
                        });

                Mapper.CreateMap<SyncIssueInfo, Gen.SyncIssueInfo>()
                    .ForMember(obj => obj.__isset, options => options.Ignore());

                Mapper.CreateMap<Gen.SyncIssueInfo, SyncIssueInfo>();

                // Only the outbound direction is registered for affected items.
                Mapper.CreateMap<AffectedItemInfo, Gen.AffectedItemInfo>()
                    .ForMember(x => x.__isset, options => options.Ignore());

                Mapper.CreateMap<SpeedLimits, Gen.SpeedLimits>()
                    .ConstructUsing(x => new Gen.SpeedLimits { UploadLimit = x.UploadLimit, DownloadLimit = x.DownloadLimit });

                Mapper.CreateMap<Gen.SpeedLimits, SpeedLimits>()
                    .ConstructUsing(x => new SpeedLimits(x.UploadLimit, x.DownloadLimit));

                Mapper.CreateMap<UnifiedLoginExternalUrls, Gen.UnifiedLoginExternalUrls>()
                    .ConstructUsing(x => new Gen.UnifiedLoginExternalUrls { Urls = x.Urls.Select(url => url.ToString()).ToList() });

                // new Uri throws UriFormatException on a string that is not an absolute URI, and
                // that failure aborts the whole mapping.
                Mapper.CreateMap<Gen.UnifiedLoginExternalUrls, UnifiedLoginExternalUrls>()
                    .ConstructUsing(x => new UnifiedLoginExternalUrls(x.Urls.Select(url => new Uri(url)).ToList()));

                // A -1 in either field means no expiry data, and then both fields are dropped. For
                // example, an ExpiresIn of 36000000000 paired with an ObtainedAt of -1 still
                // yields a token built from the string alone.
                Mapper.CreateMap<Gen.AccessToken, AccessToken>()
                    .ConstructUsing(x =>
                        x.ExpiresIn != -1 && x.ObtainedAt != -1
                            ? new AccessToken(x.Token, new DateTimeOffset(x.ObtainedAt.UnixTimeStampToDateTime()), new TimeSpan(x.ExpiresIn))
                            : new AccessToken(x.Token));

                // Each missing part is written as -1 on its own. ExpiresIn is sent as ticks and
                // ObtainedAt as a Unix timestamp taken from the offset's clock time.
                Mapper.CreateMap<AccessToken, Gen.AccessToken>()
                    .ConstructUsing(x => new Gen.AccessToken { Token = x.Token, ExpiresIn = x.ExpiresIn.HasValue ? x.ExpiresIn.Value.Ticks : -1L, ObtainedAt = x.ObtainedAt.HasValue ? x.ObtainedAt.Value.DateTime.DateTimeToUnixTimeStamp() : -1L });

                // Level and user restriction go through the name-based enum maps registered at the
                // end of this method.
                Mapper.CreateMap<WeblinkPolicyRule, Gen.WeblinkPolicyRule>()
                    .ConstructUsing(policyRule => new Gen.WeblinkPolicyRule {
                        MaxExpirationPeriod = policyRule.MaxExpirationPeriod,
                        PasswordRequired = policyRule.PasswordRequired,
                        IsEnabled = policyRule.IsEnabled,
                        Level = Mapper.Map<WeblinkLevel, Gen.WeblinkLevel>(policyRule.Level),
                        UserRestriction = Mapper.Map<WeblinkUserRestriction, Gen.WeblinkUserRestriction>(policyRule.UserRestriction)
                    });

                Mapper.CreateMap<Gen.WeblinkPolicyRule, WeblinkPolicyRule>()
                    .ConstructUsing(x => new WeblinkPolicyRule(
                        Mapper.Map<Gen.WeblinkLevel, WeblinkLevel>(x.Level),
                        x.IsEnabled,
                        x.MaxExpirationPeriod,
                        x.PasswordRequired,
                        Mapper.Map<Gen.WeblinkUserRestriction, WeblinkUserRestriction>(x.UserRestriction)));

                Mapper.CreateMap<Gen.ContactType, ContactType>();
                Mapper.CreateMap<ContactType, Gen.ContactType>();
#endregion Entities

                // Guid.Parse throws FormatException on a malformed ClientID, and new Uri throws on
                // a bad base URL, so one bad field fails the whole conversion.
                Mapper.CreateMap<Gen.OfficePluginConfiguration, OfficePluginConfiguration>()
                    .ConstructUsing(x => new OfficePluginConfiguration(Mapper.Map<System.Collections.Generic.List<Gen.MappingInfo>, System.Collections.Generic.List<MappingInfo>>(x.MappedTopLevelFolders), Guid.Parse(x.ClientID), new Uri(x.DiagnosticServiceUrlBase), Mapper.Map<Gen.ContactType, ContactType>(x.ContactType)));

                Mapper.CreateMap<Gen.OutlookPluginConfiguration, OutlookPluginConfiguration>()
                    .ConstructUsing(x => new OutlookPluginConfiguration(new Uri(x.DiagnosticServiceUrlBase), x.SyncFolderPath));

                // A Revision of zero or below yields FileVersions.Empty() and discards whatever
                // Versions and ContainsAllVersions came with it; a revision of 3 keeps the
                // converted list.
                Mapper.CreateMap<Gen.FileVersions, FileVersions>()
                    .ConstructUsing(x => x.Revision > 0 ?
                        new FileVersions(Mapper.Map<System.Collections.Generic.List<Gen.FileVersionInfo>, System.Collections.Generic.List<FileVersionInfo>>(x.Versions), x.ContainsAllVersions, x.Revision)
                         : FileVersions.Empty());

                // Versions is copied to a list first so the list-to-list map can be used.
                Mapper.CreateMap<FileVersions, Gen.FileVersions>()
                    .ConstructUsing(x => new Gen.FileVersions
                    {
                        ContainsAllVersions = x.ContainsAllVersions,
                        Versions = Mapper.Map<System.Collections.Generic.List<FileVersionInfo>, System.Collections.Generic.List<Gen.FileVersionInfo>>(x.Versions.ToList()),
                        Revision = x.Revision
                    });

                // ConvertUsing supplies the whole result, so no member mapping follows. A null
                // local path is sent as an empty string, while a null server path passes through
                // the string map above and stays null.
                Mapper.CreateMap<TopLevelFolderWrapper, Gen.TopLevelFolderModel>()
                    .ConvertUsing(wrapper => new Gen.TopLevelFolderModel
                        {
                            IsSyncedByPolicy = wrapper.IsFolderSyncedByPolicy,
                            FolderDisplayName = wrapper.FolderName,
                            TopLevelFolderName = Mapper.Map<TopLevelFoldersName, Gen.TopLevelFoldersName>(wrapper.TopLevelFolderName),
                            ServerPath = Mapper.Map<ServerPath, string>(wrapper.Folder.PathMapping.ServerPath),
                            LocalPath = wrapper.Folder.PathMapping.LocalPath ?? string.Empty
                        });

                // Each URL string becomes a Uri, with the same UriFormatException on invalid input
                // as the UnifiedLoginExternalUrls map.
                Mapper.CreateMap<Gen.UserLoginData, UserLoginData>()
                    .ConstructUsing(x => new UserLoginData(x.UnifiedLoginExternalUrls.Select(u => new Uri(u)).ToList()));

                // These enums give one value several names; map by the name the generated enum has, not by whichever one Enum.GetName picks.
                MapEnumByName<TopLevelFoldersName, Gen.TopLevelFoldersName>();
                MapEnumByName<WeblinkLevel, Gen.WeblinkLevel>();
                MapEnumByName<WeblinkUserRestriction, Gen.WeblinkUserRestriction>();
                MapEnumByName<ContactType, Gen.ContactType>();
                MapEnumByName<Storage.FileTransferStatus, Gen.FileTransferStatus>();
                MapEnumByName<ItemActivityState, Gen.ItemActivityState>();
                MapEnumByName<ItemActivityType, Gen.ItemActivityType>();
                MapEnumByName<ItemState, Gen.ItemState>();
                MapEnumByName<ItemVersionState, Gen.ItemVersionState>();
                MapEnumByName<Core.Common.MappingsValidation.MappedFolderLocalValidationResult, Gen.MappedFolderLocalValidationResult>();
                MapEnumByName<Sync.Common.Entities.Policies.PolicyType, Gen.PolicyType>();
                MapEnumByName<Sync.Common.Entities.Permissions.PermissionLevel, Gen.PermissionLevel>();
                MapEnumByName<SyncIssueCategory, Gen.SyncIssueCategory>();

                // Set last, and inside the lock, so no caller sees the flag before every map
                // exists.
                isConfigured = true;
            }
        }

        /// <summary>
        /// Builds a converter for one enum pair that matches members by name. Source names with no
        /// equally named destination member are left out, so converting such a value makes First
        /// throw InvalidOperationException. If source names A and B share the value 1 and only B
        /// exists in the destination, the array holds one pair for 1 and the value maps to B.
        /// </summary>
        private static void MapEnumByName<TSource, TDestination>()
        {
            // The names are looked up once here, not on each mapping.
            var pairs = Enum.GetNames(typeof(TSource)).Where(name => Enum.IsDefined(typeof(TDestination), name))
                .Select(name => new { Source = Enum.Parse(typeof(TSource), name), Destination = (TDestination)Enum.Parse(typeof(TDestination), name) })
                .ToArray();
            // Equals compares the boxed enum values, so any source name with the same value
            // matches; when several pairs share a value, the first one in the array wins.
            Mapper.CreateMap<TSource, TDestination>().ConvertUsing((TSource source) => pairs.First(pair => Equals(pair.Source, source)).Destination);
        }
    }
}
