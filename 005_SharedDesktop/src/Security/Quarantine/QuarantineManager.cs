namespace SharedDesktop.Security.Quarantine
{
    public static class QuarantineManager
    {
    }
}
