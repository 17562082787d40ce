// Stands in for the camera library LorvedorTofApiExt and its device: what the API reads and
// writes on a connected device.
namespace LorvedorTofApiExt.Interfaces
{
    /// <summary>
    /// Register memory of a connected device, addressed by register address.
    /// </summary>
    public interface IDevice
    {
        ulong readRaw(int address);
        void writeRaw(int address, ulong value);
    }
}
