/*
 * Reports the executing assembly's version as its dotted version string.
 */
namespace HyperV_Agent.Utilities
{
    class ApplicationVersion
    {
        internal static string GetAgentVersionStr() => System.Reflection.Assembly.GetExecutingAssembly()
            .GetName().Version.ToString();
    }
}
