namespace Ixvevo.PelnoRex.SmartletShared
{
    /// <summary>
    /// Tells a path lookup whether to return empty or the full path. The lookups that check the
    /// disk (FileName, DirectoryName, FileOrDirectory, SmartletFilePath, ReturnEmptyIfNotExist)
    /// return empty when nothing is there; the others return the full path either way.
    /// </summary>
    public enum ReturnType
    {
        ReturnEmptyIfNotExist,
        ReturnFullPath,
        FileOrDirectory,
        DirectoryName,
        File,
        FileName,
        Legacy,
        SmartletDirectoryPath,
        SmartletFilePath,
        UseHomePath
    }
}
