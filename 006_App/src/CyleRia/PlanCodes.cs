namespace CyleRia
{
    /// <summary>
    /// Keys looked up in Account.Addons. Addons uses the default comparer, so they must match the
    /// stored keys exactly, case included.
    /// </summary>
    public static class PlanCodes
    {
        public const string AdBlock = "adblock";
        public const string AdditionalDevices = "additional_devices";
        public const string BrowserManager = "browser_manager";
        public const string FileShredder = "file_shredder";
        public const string IdProtect = "id_protect";
        public const string PwdVault = "pwd_vault";
        public const string RealtimeProtection = "realtime_protection";
        public const string Vpn = "vpn";
    }
}
