/*
 * Checks RandomSplit with fixed arguments: the same seed gives the same chunk sequence, a spent
 * part yields zero, and Seek hands the rest of the turn holding an offset back to its part. Walk
 * drives an instance as an upload would, asking each live part for one chunk per round.
 */
using System.Collections.Generic;
using GPClientCommon;
using Xunit;

namespace GPClient.Tests
{
    public class RandomSplitTests
    {
        /// <summary>
        /// Walks the split the way the upload loop does: round robin over the parts until every
        /// part reports IsRandomOver.
        /// </summary>
        private static List<int>[] Walk(RandomSplit split, int parts)
        {
            List<int>[] chunks = new List<int>[parts];
            for (int i = 0; i < parts; i++) chunks[i] = new List<int>();
            bool running = true;
            while (running)
            {
                // Cleared every round and set again by any part still live, so the loop stops
                // after the first round in which every part reports IsRandomOver.
                running = false;
                for (int i = 0; i < parts; i++)
                {
                    if (split.IsRandomOver(i)) continue;
                    running = true;
                    chunks[i].Add(split.Next(i));
                }
            }
            return chunks;
        }

        [Fact]
        public void SameSeedGivesSameSplitAndPartsSumToLength()
        {
            List<int>[] first = Walk(new RandomSplit(42, 1, 4, 3, 1000), 3);
            List<int>[] second = Walk(new RandomSplit(42, 1, 4, 3, 1000), 3);
            RandomSplit sizes = new RandomSplit(42, 1, 4, 3, 1000);

            long total = 0;
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(first[i], second[i]);
                Assert.All(first[i], n => Assert.InRange(n, 1, 4));
                long sum = 0;
                first[i].ForEach(n => sum += n);
                // Each part's chunks add up to the size a fresh instance with the same arguments
                // reports, and the three sizes add up to the 1000 given.
                Assert.Equal(sizes.GetPartSize(i), sum);
                total += sum;
            }
            Assert.Equal(1000, total);
        }

        [Fact]
        public void SpentPartGivesZero()
        {
            RandomSplit split = new RandomSplit(7, 1, 4, 2, 10);
            Walk(split, 2);
            Assert.True(split.IsRandomOver(0));
            Assert.Equal(0, split.Next(0));
            Assert.Equal(0, split.Next(1));
        }

        [Fact]
        public void SeekInsideATurnHandsOutItsRestToThatPart()
        {
            RandomSplit split = new RandomSplit(3, 1, 4, 2, 100);
            // Global order of the turns: part 0, part 1, part 0, ...
            int first = split.Next(0);
            int second = split.Next(1);
            // An offset one short of the end of part 0's first turn falls in that turn, so part 0
            // gets just one more unit; NextPartIndex then moves to part 1, which repeats its
            // earlier chunk.
            Assert.Equal(0, split.Seek(first - 1));
            Assert.Equal(1, split.Next(0));
            Assert.Equal(1, split.NextPartIndex);
            Assert.Equal(second, split.Next(1));
        }
    }
}
