namespace SharedDesktop.Security.Quarantine
{
    /// <summary>
    /// Imported (also statically) by the applications and junk-shredder services, which use
    /// nothing of it yet; the quarantine itself is the antivirus engine's.
    /// </summary>
    public static class QuarantineManager
    {
    }
}
