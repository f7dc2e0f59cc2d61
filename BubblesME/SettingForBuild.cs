/// <summary>
/// Holds a build's four version numbers and the URL server it targets.
/// </summary>
public class SettingForBuild
{
	public int Major;
	public int Minor;
	public int Revision;
	public int Build;
	public eUrlServers UrlServer;
}

public class SettingsForBuild
{
	public SettingForBuild BuildSetting;
}
