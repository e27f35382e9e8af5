namespace SharedDesktop.SoftwareUpdate
{
    /// <summary>
    /// Step of an update in progress. The names the Windows update handler raises are aliases of
    /// the steps they are, so ToTranslatable names them all.
    /// </summary>
    public enum UpdateProgressStatus
    {
        ConnectingToServer,
        DownloadUpdatePackage,
        ExtractingUpdatePackage,
        DownloadSDKPackage,
        ExtractingSDKPackage,
        ReplacingAppFiles,
        ReplacingSdkFiles,
        RollingBack,
        UpdatingRegistry,
        CleaningUp,
        Restarting,
        SdkExtractionFailed,

        DownloadStart = ConnectingToServer,
        Download = DownloadUpdatePackage,
        UpdateExtraction = ExtractingUpdatePackage,
        SdkDownload = DownloadSDKPackage,
        AppFilesReplace = ReplacingAppFiles,
        AppFilesReplaceFailed = RollingBack,
        SdkFilesReplace = ReplacingSdkFiles,
        AppRegistryUpdate = UpdatingRegistry,
        AppLaunch = Restarting,
    }
}
