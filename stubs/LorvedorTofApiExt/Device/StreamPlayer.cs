// Stands in for the camera library LorvedorTofApiExt and its device: playback of a .bltstream
// file, steered through the stream-player registers and mirrored in the API settings.
using System;
using LorvedorTofApiExt.C;
using LorvedorTofApiExt.Classes;

namespace LorvedorTofApiExt.Device
{
    internal class StreamPlayer : DeviceBase
    {
        private readonly StreamFileReader reader_;
        private readonly LorvedorTofApiSettings settings_;
        private int pos_ = 0;
        private bool show_ = true;
        private DateTime nextFrame_ = DateTime.Now;

        public StreamPlayer(string filename, LorvedorTofApiSettings settings)
        {
            reader_ = new StreamFileReader(filename);
            settings_ = settings;
            string[] pon = (reader_.pon + "--").Split('-');
            set("DeviceType", (ulong)(ushort)reader_.deviceType);
            set("PonFamily", ulong.TryParse(pon[0], out ulong family) ? family : 0);
            set("PonNumber", ulong.TryParse(pon[1], out ulong number) ? number : 0);
            set("PonRevision", ulong.TryParse(pon[2], out ulong revision) ? revision : 0);
            set("SequentialNr", (ulong)reader_.sequentialNr);
            set("LorvedorStreamTotalFrameCount", (ulong)reader_.frameCount);
            settings_.LorvedorStreamTotalFrameCount = reader_.frameCount;
            settings_.LorvedorStreamPos = 0;
            settings_.LorvedorStreamAutoPlaybackSpeed = (float)field("LorvedorStreamAutoPlaybackSpeed", "LorvedorStreamAutoPlaybackSpeed");
        }

        public override void trigger()
        {
            lock (lock_)
            {
                show_ = true;
            }
            wake();
        }

        protected override ulong onWrite(RegisterDef def, ulong value)
        {
            switch (def.name)
            {
                case "LorvedorStreamAutoPlaybackSpeed":
                    float speed = (float)def.fields[0].get(value);
                    settings_.LorvedorStreamAutoPlaybackSpeed = speed;
                    // The last speed other than 0 is what Play and Rev resume with after a pause.
                    if (speed != 0)
                        settings_.lorvedorStreamAutoPlaybackSpeedBeforePause = Math.Abs(speed);
                    nextFrame_ = DateTime.Now;
                    break;
                case "LorvedorStreamPos":
                    moveTo((long)value);
                    return (ulong)pos_;
                case "LorvedorStreamPosIncrement":
                    moveTo(pos_ + (long)def.fields[0].get(value));
                    break;
            }
            return value;
        }

        protected override TimeSpan step()
        {
            Frame frame = null;
            float speed;
            lock (lock_)
            {
                speed = (float)field("LorvedorStreamAutoPlaybackSpeed", "LorvedorStreamAutoPlaybackSpeed");
                if (reader_.frameCount == 0)
                    return TimeSpan.FromMilliseconds(200);
                if (!show_ && speed != 0 && DateTime.Now >= nextFrame_)
                {
                    int next = pos_ + Math.Sign(speed);
                    if (next < 0 || next >= reader_.frameCount)
                    {
                        // The end of the file pauses the playback.
                        set("LorvedorStreamAutoPlaybackSpeed", 0);
                        settings_.LorvedorStreamAutoPlaybackSpeed = 0;
                    }
                    else
                    {
                        moveTo(next);
                    }
                    nextFrame_ = DateTime.Now.AddSeconds(1 / ((reader_.frameRate > 0 ? reader_.frameRate : 10) * Math.Abs(speed)));
                }
                if (show_)
                {
                    show_ = false;
                    frame = reader_.read(pos_);
                }
            }
            if (frame != null)
                produce(frame);
            return speed == 0 ? TimeSpan.FromMilliseconds(200) : nextFrame_ - DateTime.Now;
        }

        /// <summary>
        /// Moves to a frame (clamped to the file) and shows it; call under lock_.
        /// </summary>
        private void moveTo(long pos)
        {
            pos_ = (int)Math.Max(0, Math.Min(reader_.frameCount - 1, pos));
            set("LorvedorStreamPos", (ulong)pos_);
            settings_.LorvedorStreamPos = pos_;
            show_ = true;
        }

        public void close()
        {
            stop();
            reader_.Dispose();
        }
    }
}
