namespace SystemToolsWindows.StartupItems.Type
{
	/// <summary>
	/// Default names no view; the other two choose the 64-bit or 32-bit registry.
	/// </summary>
	public enum RegistryViewType
	{
		Default,
		Registry64,
		Registry32,
	}
}
