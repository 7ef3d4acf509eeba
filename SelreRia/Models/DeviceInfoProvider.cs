/*
 * Builds this machine's DeviceInfo once at construction and tells whether a source belongs to this
 * device.
 */
using System;
using Shared;
using Shared.Models;
using SelreRia.Utilities;

namespace SelreRia.Models
{
    public class DeviceInfoProvider : IDeviceInfoProvider
    {
        /// <summary>
        /// ServiceContext.Instance.AppDataSource must be initialised first. The id persists under
        /// DEVICE_ID so it stays stable across runs, and a blank or missing value is replaced by a
        /// new GUID that is stored back.
        /// </summary>
        public DeviceInfoProvider() 
        {
            DeviceInfo = new DeviceInfo();
            var ad = ServiceContext.Instance.AppDataSource.ApplicationData;
            var uuid = ad.GetValue("DEVICE_ID");
            if (!string.IsNullOrWhiteSpace(uuid))
            {
                DeviceInfo.Uuid = uuid;
            }
            else
            {
                DeviceInfo.Uuid = Guid.NewGuid().ToString();
                ad.SetValue("DEVICE_ID", DeviceInfo.Uuid);
            }

            var tmp = DeviceUtils.GetModel();
            // Falls back to "Windows" when no model is reported.
            DeviceInfo.Model = (!string.IsNullOrWhiteSpace(tmp) ? tmp : "Windows");

            DeviceInfo.Name = Environment.MachineName;
        }

        public DeviceInfo DeviceInfo { get; private set; }


        /// <summary>
        /// True only for a "device" source whose DeviceId matches this machine's id, ignoring case.
        /// The blank-id check runs first, so a null source gives false before SourceType is read.
        /// </summary>
        public bool IsCurrentDevice(Source source)
        {
            var id = source?.DeviceId;
            return !string.IsNullOrWhiteSpace(id) && "device" == source.SourceType && id.Equals(DeviceInfo.Uuid, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
