/*
 * Builds the list of checks a local folder must pass before a mapping can be moved to it, and
 * hands that list to the base validator through ValidateRemapPath. The fixed checks on path
 * support, reparse points, drive type, availability and path length always come first. Checks
 * against existing mappings are added only when mappings exist, and the desktop and documents
 * check only when the setting was on at construction. The empty-folder and free-space checks
 * always close the list.
 */
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Impl.Services.Repository;
using Sync.Desktop.Core.Items.UnsupportedNames;

namespace Sync.Desktop.Core.Application.Impl
{
	public class RemapFolderPathValidator : FolderPathBaseValidator, IRemapFolderPathValidator
	{
		private readonly IItemRepository itemRepository;
		private readonly ITopLevelFolderResolver topLevelFolderResolver;
		private readonly IItemManager itemManager;
		private readonly IFileSystem fileSystem;
		private readonly ISupportedPathsManager supportedPathsManager;
		/// <summary>
		/// Read once in the constructor, so a later change to the setting is only seen by a new
		/// instance.
		/// </summary>
		private readonly bool validateRemapToDocumentsAndDesktop;

		/// <summary>Initializes a new instance of the <see cref="RemapFolderPathValidator"/> class.</summary>
		/// <param name="itemRepository">The item repository.</param>
		/// <param name="fileSystem">The file system.</param>
		/// <param name="itemManager">The item manager.</param>
		/// <param name="topLevelFolderResolver">The top level folder resolver.</param>
		/// <param name="applicationSettingsManager">The application settings manager.</param>
		/// <param name="supportedPathsManager">The supported paths manager.</param>
		public RemapFolderPathValidator(IItemRepository itemRepository, IFileSystem fileSystem,
			IItemManager itemManager, ITopLevelFolderResolver topLevelFolderResolver,
			IApplicationSettingsManager applicationSettingsManager, ISupportedPathsManager supportedPathsManager)
			: base(fileSystem)
		{
			Guard.NotNull(itemRepository, "itemRepository");
			Guard.NotNull(fileSystem, "fileSystem");
			Guard.NotNull(itemManager, "itemManager");
			Guard.NotNull(topLevelFolderResolver, "topLevelFolderResolver");
			Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");
			this.fileSystem = fileSystem;
			this.itemRepository = itemRepository;
			this.topLevelFolderResolver = topLevelFolderResolver;
			this.itemManager = itemManager;
			this.supportedPathsManager = supportedPathsManager;
			validateRemapToDocumentsAndDesktop = applicationSettingsManager.GetSettings().ValidateRemapToDocumentsAndDesktop;
		}

		/// <summary>Validates the path.</summary>
		/// <param name="mappingLocalPath">The mapping local path.</param>
		/// <returns>Validation result</returns>
		public MappedFolderLocalValidationResult ValidateRemapPath(string mappingLocalPath)
		{
			// All the work is done by the base ValidatePath, which takes its rules from
			// GetValidationRules below.
			return ValidatePath(mappingLocalPath);
		}

		/// <summary>Gets the validation rules.</summary>
		/// <returns>sequence of validation rules</returns>
		protected override IList<ILocalPathValidationRule> GetValidationRules()
		{
			// A new list is built on every call, so each validation sees the current mappings
			// rather than those present when the instance was created.
			var validationRules =
				new List<ILocalPathValidationRule>
				{
					new LocalPathIsSupportedValidationRule(supportedPathsManager),
					new SyncFolderIsNotReparsePointValidationRule(fileSystem),
					new TargetDriveIsNotFixedValidationRule(fileSystem),
					new SyncFolderPathAvailableValidationRule(fileSystem),
					new MaximumFilePathValidationRule(fileSystem)
				};

			var mappings = itemManager.GetMappings();
			// With no mappings the two mapping rules are left out; for example, on a remap with
			// nothing mapped, only the fixed rules plus the final empty-folder and free-space
			// rules apply.
			if (mappings.Any())
			{
				// Materialized with ToList so both rules share one snapshot of the mapped paths
				// taken at this moment.
				var mappedLocalPaths = mappings.Select(m => m.LocalPath).ToList();
				validationRules.Add(new LocalFolderNotMappedValidationRule(mappedLocalPaths));
				validationRules.Add(new LocalFolderIsNotAncestorOrDescendantOfMappedFolderValidationRule(mappedLocalPaths));
			}

			if (validateRemapToDocumentsAndDesktop)
			{
				validationRules.Add(new ProhibitedDesktopFoldersValidationRule(topLevelFolderResolver));
			}

			// Added after all the conditional rules, so these two always end the list whichever
			// optional rules were included.
			validationRules.Add(new TargetFolderEmptyValidationRule(fileSystem));
			validationRules.Add(new FreeSpaceAmountValidationRule(itemRepository, fileSystem));

			return validationRules;
		}
	}
}
