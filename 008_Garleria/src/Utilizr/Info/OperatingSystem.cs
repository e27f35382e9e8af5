namespace Utilizr.Info
{
    public enum OperatingSystem
    {
        Unknown,
        Windows2000,
        WindowsXP_Vista,
        WindowsVista_7,
        Windows7_8,
        Windows8_10,
        Windows10,
    }

    public static class OSVersion
    {
        public const OperatingSystem XP = OperatingSystem.WindowsXP_Vista;
    }
}
