// Stand-in for OMCS's short audio message (served by no registry): a recorded voice message as the
// client sends it through the chat messages. Nothing in this stand-in records sound.
using System;

namespace OMCS.Passive.ShortMessages
{
    public class AudioMessage
    {
        public string CreatorID { get; set; }
        public DateTime CreateTime { get; set; }

        /// <summary>The sound, as recorded.</summary>
        public byte[] AudioData { get; set; }

        /// <summary>How long the message plays.</summary>
        public int SpanInMSecs { get; set; }

        /// <summary>Who recorded the message and when, as one ID.</summary>
        public string GetUniqueID()
        {
            return this.CreatorID + "-" + this.CreateTime.Ticks;
        }
    }
}
