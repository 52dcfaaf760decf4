/*
 * Turns a serializable set of per-colour shot counts into a dictionary keyed by BubbleColor, plus
 * their total. The constructor works out the total once. Counts hands out the dictionary itself,
 * so changes made through it do not update TotalShots.
 */
namespace DragonPop
{
    using UnityEngine;
    using System.Collections.Generic;

    [System.Serializable]
    public class ShotsData
    {
        public int Red = 0;
        public int Green = 0;
        public int Blue = 0;
        public int Yellow = 0;
        public int Orange = 0;
        public int Purple = 0;
        public int Grey = 0;
    }

    public class Shots
    {
        Dictionary<BubbleColor, int> counts = new Dictionary<BubbleColor, int>();
        ShotsData data;
        int totalShots = 0;

        public Shots(ShotsData data)
        {
            // Add throws on a repeated key, so each colour is stored once; a null data throws
            // before anything is stored.
            this.counts.Add(BubbleColor.Red, data.Red);
            this.counts.Add(BubbleColor.Green, data.Green);
            this.counts.Add(BubbleColor.Blue, data.Blue);
            this.counts.Add(BubbleColor.Yellow, data.Yellow);
            this.counts.Add(BubbleColor.Orange, data.Orange);
            this.counts.Add(BubbleColor.Purple, data.Purple);
            this.counts.Add(BubbleColor.Grey, data.Grey);

            foreach(var count in counts.Values)
            {
                this.totalShots += count;
            }
        }

        public Dictionary<BubbleColor, int> Counts
        {
            get { return counts; }
        }

        public int TotalShots
        {
            get { return totalShots; }
        }
    }
}
