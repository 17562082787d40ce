// Replaces the outside utility library SysafenExtensions: a thread-safe holder of the last log
// lines, as CyveTro's log uses it.
using System.Collections.Generic;

namespace SysafenExtensions
{
    public class LogLinesHolder
    {
        private readonly int maxLines_;
        private readonly Queue<string> lines_ = new Queue<string>();
        private bool changed_ = false;

        public LogLinesHolder(int maxLines)
        {
            maxLines_ = maxLines;
        }

        /// <summary>
        /// True when lines were added or cleared since the last getText.
        /// </summary>
        public bool changed { get { lock (lines_) { return changed_; } } }

        public void addLine(string line)
        {
            lock (lines_)
            {
                lines_.Enqueue(line);
                while (lines_.Count > maxLines_)
                    lines_.Dequeue();
                changed_ = true;
            }
        }

        public string getText()
        {
            lock (lines_)
            {
                changed_ = false;
                return string.Join(Utils.nl, lines_);
            }
        }

        public void clear()
        {
            lock (lines_)
            {
                lines_.Clear();
                changed_ = true;
            }
        }
    }
}
