namespace Sync.Desktop.Core.Application.Entities
{
    public enum CouldNotCreateMappingReason
    {
        InvalidLocalPath = 1,
        ExistingItemIsFile = 2,
        ParentFolderNotFound = 3,
        InvalidServerPath = 4,
        TargetHasOnlyViewPermissions = 5,
        TargetIsASubfolderOfAnotherMapping = 6,
        TargetDriveIsNotFixed = 7,
        DestinationSourceIsUnavailable = 8,
        MaximumFilePathLengthReached = 9,
        LocalFolderMappedToAnotherServerPath = 10,
        ServerFolderMappedToAnotherLocalPath = 11,
        ServerPathUnsupported = 12,
        ServerPathIsIgnored = 13
    }
}
