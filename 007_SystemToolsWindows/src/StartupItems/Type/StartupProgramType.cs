namespace SystemToolsWindows.StartupItems.Type
{
	/// <summary>
	/// Says whether a startup program is listed in the registry or as a file.
	/// </summary>
	public enum StartupProgramType
	{
		Registry,
		File,
	}
}
