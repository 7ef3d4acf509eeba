using System.Reflection;

/// <summary>
/// generated from MasterAssemblyInfoTemplate.cs; do not edit directly
/// </summary>

internal static class MasterAssemblyInfo
{
	public const string BuildNumber = "1059";
	private const string MajorVersion = "1";
	private const string MinorVersion = "4";
	private const string DbVersionNumber = "18";
	public const string AssemblyVersion = MajorVersion + "." + MinorVersion + "." + BuildNumber;
	public const string AssemblyFileVersion = MajorVersion + "." + MinorVersion + "." + BuildNumber;
	public const string CopyrightYear = "2021-2022";
	public const string Copyright = "Copyright © " + CopyrightYear + " by Northwind Ltd. All rights reserved.";
	public const string Company = "Northwind Ltd.";
	public const string Product = "Fabrikam";
	public const string Trademark = "Fabrikam is a registered trademark of Northwind Ltd.";
	public const string PlatformAgentName = "windows";
}
