namespace Sync.Desktop.Core.Common.MappingsValidation
{
    public enum MappedFolderLocalValidationResult
    {
        ValidationSucceeded,
        DriveIsNotFixed,
        FolderIsNotEmpty,
        NotEnoughSpace,
        SourceUnavailable,
        ConflictWithExistingMappings,
        MaximumFilePathReached,
        SubfolderOrAncestorOfProhibitedFolder,
        LocalFolderAlreadyMapped,
        ServerFolderAlreadyMapped,
        LocalPathUnsupported,
        LocalPathIsReparsePoint
    }
}
