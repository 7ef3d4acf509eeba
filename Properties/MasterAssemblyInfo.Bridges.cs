/// <summary>
/// Holds assembly metadata as compile-time constants, and the version strings are joined from their
/// major, minor and build parts. With the values here, both AssemblyVersion and AssemblyFileVersion
/// become "1.2.1050", while DbVersionNumber and PlatformAgentName stand apart from the version.
/// </summary>
internal static class MasterAssemblyInfo {
    public const string BuildNumber = "1050";
    private const string MajorVersion = "1";
    private const string MinorVersion = "2";
    private const string DbVersionNumber = "18";
    public const string AssemblyVersion = MajorVersion + "." + MinorVersion + "." + BuildNumber;
    public const string AssemblyFileVersion = MajorVersion + "." + MinorVersion + "." + BuildNumber;
    public const string Copyright = "Copyright © 2018-2020 by Example Corp. All rights reserved.";
    public const string Company = "Example Corp.";
    public const string Product = "Example Suite";
    public const string Trademark = "Example Suite is a registered trademark of Example Corp.";
    public const string PlatformAgentName = "windows";

}
