using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Velririx")]
[assembly: AssemblyProduct("Velririx")]
[assembly: AssemblyCompany("Examplesoft Inc.")]

[assembly: AssemblyDescription("Copyright © 2021-2022 by Examplesoft Inc. All rights reserved.")]
[assembly: AssemblyCopyright("Copyright © 2021-2022 by Examplesoft Inc. All rights reserved.")]
[assembly: AssemblyTrademark("Velririx is a registered trademark of Examplesoft, Inc.")]
[assembly: AssemblyCulture("")]

[assembly: Guid("8bb33e6a-f988-4110-a3bd-467b537458a0")]

#if DEBUG
[assembly: AssemblyVersion("1.4.1059.0")]
[assembly: AssemblyFileVersion("1.4.1059.0")]
#else
[assembly: AssemblyVersion("1.4.1059.0")]
[assembly: AssemblyFileVersion("1.4.1059.0")]
#endif

[assembly: InternalsVisibleTo("ViewModels")]
[assembly: InternalsVisibleTo("Views")]
[assembly: InternalsVisibleTo("Shared")]
[assembly: InternalsVisibleTo("Platform")]

internal static class MasterAssemblyInfo
{
    public const string BuildNumber   = "1059";
    private const string MajorVersion = "1";
    private const string MinorVersion = "4";
    private const string DbVersionNumber = "18";

    public const string AssemblyVersion     = MajorVersion + "." + MinorVersion + "." + BuildNumber;
    public const string AssemblyFileVersion = MajorVersion + "." + MinorVersion + "." + BuildNumber;
    public const string CopyrightYear       = "2021-2022";
    public const string Copyright           = "Copyright © 2021-2022 by Examplesoft Inc. All rights reserved.";
    public const string Company             = "Examplesoft Inc.";
    public const string Product             = "Velririx";
    public const string Trademark           = "Velririx is a registered trademark of Examplesoft, Inc.";

    public const string PlatformAgentName = "windows";
}
