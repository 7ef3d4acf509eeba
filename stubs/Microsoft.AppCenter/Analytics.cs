// Stand-in for the Microsoft.AppCenter.Analytics package, which NuGet doesn't serve here.
// A plain stand-in: App names the service when it starts AppCenter; it records nothing.
namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// The analytics service that AppCenter.Start is given.
    /// </summary>
    public static class Analytics
    {
    }
}
