namespace SystemToolsWindows.StartupItems.Type
{
	/// <summary>
	/// Where a startup program is registered: a registry Run value or a file in a startup folder.
	/// </summary>
	public enum StartupProgramType
	{
		Registry,
		File,
	}
}
