// Stands in for the camera library LorvedorTofApiExt and its device: the layout of a reference
// frame, to tell whether frames can be averaged together.
using System.Linq;

namespace LorvedorTofApiExt.Classes
{
    public class FrameRef
    {
        private string layout_;

        /// <summary>
        /// True when the frame has the reference's channels, in the same order and resolution.
        /// </summary>
        public bool check(Frame frame)
        {
            return layout_ != null && layout_ == layout(frame);
        }

        public void reset(Frame frame)
        {
            layout_ = layout(frame);
        }

        private static string layout(Frame frame)
        {
            return string.Join(";", frame.channels.Select(c => c.id + ":" + c.sequenceCounter + ":" + c.xRes + "x" + c.yRes));
        }
    }
}
