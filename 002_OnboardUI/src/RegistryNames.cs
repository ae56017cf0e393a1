/*
 * Registry value names: a developer-testing flag and the last selected environment.
 */
namespace Onboard.UI
{
	public static class RegistryNames
	{
		public const string DEV_TESTING_KEY = "devtesting";
		public const string LAST_SELECTED_ENV = "last_environment";
	}
}
