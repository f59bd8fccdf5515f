// Stand-in for the outside library zy: zy.Environment, the check of the installed .NET Framework.
namespace zy
{
	public static class Environment
	{
		public enum FrameworkVersion { DotNetFramework40Client, DotNetFramework40Full }

		/// <summary>The .NET Framework 4 profiles (Client and Full) are there when this process runs on CLR 4 or later
		/// (.NET Framework 4.x, Mono).</summary>
		public static bool IsInstalled(FrameworkVersion version)
		{
			return System.Environment.Version.Major >= 4;
		}
	}
}
