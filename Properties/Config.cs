/// <summary>
/// Holds compile-time constants for assembly metadata. AssemblyVersion and AssemblyFileVersion are
/// both joined as major.minor.build from the same private parts, so one edit to BuildNumber moves
/// both. Because they are const, their values are fixed into whatever code is compiled against
/// them.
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
    public const string Copyright = "Copyright © 2021-2022 by Northwind Labs Inc. All rights reserved.";
    public const string Company = "Northwind Labs Inc.";

    public const string Product = "Velririx";
    public const string Trademark = "Velririx is a registered trademark of Northwind Labs, Inc.";
    
    public const string PlatformAgentName = "windows";
}
