using System;
using System.Runtime.InteropServices;

[assembly: CLSCompliant(true)]
[assembly: ComVisible(false)]
[assembly: GuidAttribute("7f4fb050-492f-11ed-a210-f7ed9e1cdce3")]

internal static class MasterAssemblyInfo
{
  public const string BuildNumber = "1059";

  const string MajorVersion = "1";
  const string MinorVersion = "4";
  const string DbVersionNumber = "18";

  /// <summary>
  /// These version strings are literals, not built from MajorVersion, MinorVersion and BuildNumber,
  /// so changing those constants does not update them.
  /// </summary>
  public const string AssemblyVersion = "1.4.1059";
  public const string AssemblyFileVersion = "1.4.1059";
  public const string CopyrightYear = "2021-2022";
  public const string Copyright = "Copyright © 2021-2022 by Example Corp. All rights reserved.";
  public const string Company = "Example Corp.";
  public const string Product = "Velririx";
  public const string Trademark = "Velririx is a registered trademark of Example Corp.";

  public const string PlatformAgentName = "windows";
}
