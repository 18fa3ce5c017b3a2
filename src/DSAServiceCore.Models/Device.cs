/*
 * A detected device with its name, hardware id and driver version, held as plain public fields.
 */
namespace DSAServiceCore.Models
{
    public class Device
    {
        public string Name;
        public string HardwareId;
        public string DriverVersion;
    }
}
