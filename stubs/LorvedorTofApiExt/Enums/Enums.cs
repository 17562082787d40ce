// Stands in for the camera library LorvedorTofApiExt and its device: channel kinds, units, palettes.
namespace LorvedorTofApiExt.Enums
{
    /// <summary>
    /// What a channel of a frame holds. DistAmp is the amplitude that comes with a distance
    /// measurement; Inv marks an unused channel slot.
    /// </summary>
    public enum ChannelId
    {
        Inv = 0,
        Distance = 1,
        DistAmp = 2,
        Phase = 3,
    }

    public enum Unit
    {
        None = 0,
        Meter = 1,
        Radian = 2,
    }

    /// <summary>
    /// Colour scales for pictures of a channel: BWR runs from blue over white to red.
    /// </summary>
    public enum ColorPalette
    {
        BWR = 0,
    }
}
