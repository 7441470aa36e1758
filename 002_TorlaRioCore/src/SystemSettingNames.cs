/*
 * Holds string constants naming system settings.
 */
namespace TorlaRio.Core
{
	public static class SystemSettingNames
	{
		public const string TargetManagerName = "TargetManagerEnabled";
	}
}
