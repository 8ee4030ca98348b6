/*
 * Groups one numeric software version code with three strings for the software version name,
 * system version and kernel version. The constructor takes the code first, while the properties
 * list the name first.
 */
namespace ObdaLor.Api.Models
{
    public class VersionInfoModel
    {
        public VersionInfoModel()
        {
        }

        public VersionInfoModel(int softwareVersionCode, string softwareVersionName,
            string systemVersion, string kernelVersion)
        {
            SoftwareVersionCode = softwareVersionCode;
            SoftwareVersionName = softwareVersionName;
            SystemVersion = systemVersion;
            KernelVersion = kernelVersion;
        }

        public string SoftwareVersionName { get; set; }
        public int SoftwareVersionCode { get; set; }
        public string SystemVersion { get; set; }
        public string KernelVersion { get; set; }
    }
}
