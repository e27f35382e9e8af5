namespace PasswordExtension.IPC
{
    public static class Info
    {
        /// <summary>
        /// Both ends of the service must use this same endpoint.
        /// </summary>
        public const string ADDRESS = "net.pipe://localhost/jdiss/pwdextservice";
    }
}
