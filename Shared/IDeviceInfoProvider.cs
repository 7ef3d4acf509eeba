using Shared.Models;

namespace Shared
{
    /// <summary>The device info provider.</summary>
    public interface IDeviceInfoProvider
    {
        /// <summary>Gets the device info</summary>
        DeviceInfo DeviceInfo { get; }

        /// <summary>Determines if the source is from the current device</summary>
        /// <param name="source">source device info record</param>
        /// <returns>Boolean if it is or is not</returns>
        bool IsCurrentDevice(Source source);
    }
}
