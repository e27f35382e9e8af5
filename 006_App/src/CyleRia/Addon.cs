namespace CyleRia
{
    public class Addon
    {
        public string PlanCode { get; set; }
    }
}
