namespace SharedDesktop.SoftwareUpdate
{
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

        /// <summary>
        /// Each alias shares the value of the member it names, so a switch cannot list both, and
        /// ToString may return either name.
        /// </summary>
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
