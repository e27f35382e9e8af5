namespace CyleRia
{
    /// <summary>
    /// An add-on on sale in the app (ad blocking, identity protection, password vault).
    /// </summary>
    public class Addon
    {
        public string PlanCode { get; set; }
    }
}
