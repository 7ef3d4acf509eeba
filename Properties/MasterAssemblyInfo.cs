using System.Reflection;
using System.Runtime.InteropServices;


[assembly: AssemblyTitle("Velririx")]
[assembly: AssemblyDescription("The EvleVex solution, let's rethink CRM")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany(MasterAssemblyInfo.Company)]
[assembly: AssemblyProduct(MasterAssemblyInfo.Product)]
[assembly: AssemblyCopyright(MasterAssemblyInfo.Copyright)]
[assembly: AssemblyTrademark(MasterAssemblyInfo.Trademark)]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]

[assembly: AssemblyVersion(MasterAssemblyInfo.AssemblyVersion)]
[assembly: AssemblyFileVersion(MasterAssemblyInfo.AssemblyFileVersion)]
#if !COMMERCIAL_BUILD
[assembly: AssemblyInformationalVersion("PUBLIC")]
#endif

internal static class MasterAssemblyInfo
{
    public const string BuildNumber = "1059";

    private const string MajorVersion = "1";
    private const string MinorVersion = "4";
    private const string DbVersionNumber = "18";

    public const string AssemblyVersion = MajorVersion + "." + MinorVersion + "." + BuildNumber;
    public const string AssemblyFileVersion = AssemblyVersion;

    public const string CopyrightYear = "2021-2022";
    public const string Copyright = "Copyright © 2021-2022 by Northwind Labs Inc. All rights reserved.";
    public const string Company = "Northwind Labs Inc.";
    public const string Product = "Velririx";
    public const string Trademark = "Velririx is a registered trademark of Northwind Labs, Inc.";

    public const string PlatformAgentName = "windows";
}
