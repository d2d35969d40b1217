internal static class NAssemblyInfo
{
	public const string TitleBase = "Example Vendor Analytics";
	public const string Variant = null;
	public const string VersionBuildRevision = "0.0";
	public const string CopyrightYears = "2009-2023";
}

internal static class NComponentInfo
{
	public const string Company = "Example Vendor";
	public const string Name = "Example Vendor Analytics";
	public const string Version = "9.0";
}

internal static class NVersionInfo
{
	public const string Company = "Example Vendor";
	public const string DotNetVersion = "9.0.NET";
}
