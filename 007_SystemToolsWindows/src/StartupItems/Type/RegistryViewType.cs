namespace SystemToolsWindows.StartupItems.Type
{
	/// <summary>
	/// The registry view a Run value was read from; Default follows the operating system.
	/// </summary>
	public enum RegistryViewType
	{
		Default,
		Registry64,
		Registry32,
	}
}
