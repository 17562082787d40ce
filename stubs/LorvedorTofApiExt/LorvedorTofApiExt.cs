// Stands in for the camera library LorvedorTofApiExt and its device: the API object the host
// creates from its saved settings.
using System.Collections.Generic;

namespace LorvedorTofApiExt
{
    public class LorvedorTofApiExt : LorvedorTofApi
    {
        public LorvedorTofApiExt(Dictionary<string, object> settingsDic) : base(settingsDic)
        {
        }
    }
}
