using System.Reflection;

[assembly: AssemblyTitle(NAssemblyInfo.TitleBase + NAssemblyInfo.Variant)]
[assembly: AssemblyCompany(NComponentInfo.Company)]
[assembly: AssemblyProduct(NComponentInfo.Name)]
[assembly: AssemblyVersion(NComponentInfo.Version + "." + NAssemblyInfo.VersionBuildRevision)]
[assembly: AssemblyFileVersion(NComponentInfo.Version + "." + NAssemblyInfo.VersionBuildRevision)]
[assembly: AssemblyCopyright("Copyright © " + NAssemblyInfo.CopyrightYears + " " + NVersionInfo.Company)]
