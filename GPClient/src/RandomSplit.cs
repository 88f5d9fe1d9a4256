/*
 * Splits length bytes into rounds of random size and deals the rounds to the parts in turn, 0, 1,
 * … and then wrapping around. The whole sequence is fixed by the seed. Seek rebuilds any position
 * by replaying from the start, and GetPartSize replays the sequence on a separate Random to total
 * each part. Next draws rounds until the requested part has one queued; rounds dealt to other
 * parts wait in their own queues, so parts can be read in any interleaving.
 */
using System;
using System.Collections.Generic;

namespace GPClientCommon
{
    /// <summary>
    /// 随机分片器：把 length 字节的数据按轮次依次分给各个分片，每轮随机分 min 到 max 字节，
    /// 最后一轮取剩余字节。相同的种子得到相同的分法。
    /// </summary>
    public class RandomSplit
    {
        private readonly int m_Seed;
        private readonly int m_Min;
        private readonly int m_Max;
        private readonly int m_PartCount;
        private readonly long m_Length;
        private Random m_Random;
        /// <summary>
        /// 已分出的字节数
        /// </summary>
        private long m_Position;
        /// <summary>
        /// Seek 落在一轮中间时，该轮剩下的字节数
        /// </summary>
        private int m_Partial;
        /// <summary>
        /// One queue per part, holding round sizes already drawn but not yet returned by Next. A
        /// part that is never read keeps collecting entries.
        /// </summary>
        private Queue<int>[] m_Pending;
        private long[] m_PartSize;

        public RandomSplit(int seed, int min, int max, int partCount, long length)
        {
            m_Seed = seed;
            m_Min = min;
            m_Max = max;
            m_PartCount = partCount;
            m_Length = length;
            // Seek(0) sets up the Random and the queues, so the object is ready to use as soon as
            // it is constructed.
            Seek(0);
        }

        /// <summary>
        /// Next 可能返回的最大值
        /// </summary>
        public int Max
        {
            get { return m_Max; }
        }

        /// <summary>
        /// 下一轮所属的分片
        /// </summary>
        public int NextPartIndex { get; private set; }

        /// <summary>
        /// 已分出 position 字节后，下一轮的随机长度
        /// </summary>
        private int TurnSize(Random random, long position)
        {
            // Random.Next has an exclusive upper bound, hence m_Max + 1. The last round is clipped
            // to the bytes that remain, so the result is never above m_Max and the cast to int
            // cannot overflow.
            return (int)Math.Min(random.Next(m_Min, m_Max + 1), m_Length - position);
        }

        /// <summary>
        /// 分出下一轮，把长度交给该轮所属的分片，数据已分完时返回 false
        /// </summary>
        private bool Draw()
        {
            if (m_Partial == 0 && m_Position == m_Length) return false;
            int size = m_Partial;
            if (size == 0)
            {
                size = TurnSize(m_Random, m_Position);
                m_Position += size;
            }
            m_Partial = 0;
            m_Pending[NextPartIndex].Enqueue(size);
            NextPartIndex = (NextPartIndex + 1) % m_PartCount;
            return true;
        }

        /// <summary>
        /// 指定分片的下一段长度，该分片分完后返回 0
        /// </summary>
        public int Next(int part)
        {
            while (m_Pending[part].Count == 0)
            {
                if (!Draw()) return 0;
            }
            return m_Pending[part].Dequeue();
        }

        /// <summary>
        /// 指定分片的数据是否已全部由 Next 取出
        /// </summary>
        public bool IsRandomOver(int part)
        {
            while (m_Pending[part].Count == 0)
            {
                if (!Draw()) return true;
            }
            return false;
        }

        /// <summary>
        /// 指定分片分到的总字节数
        /// </summary>
        public long GetPartSize(int part)
        {
            if (m_PartSize == null)
            {
                long[] sizes = new long[m_PartCount];
                Random random = new Random(m_Seed);
                long position = 0;
                // Worked example with min 2, max 4, two parts and length 10: if the draws are 3, 4
                // and 4, the last one is clipped to 3. Part 0 then totals 3 + 3 = 6 and part 1
                // totals 4. The result is cached and is not affected by Seek.
                for (int i = 0; position < m_Length; i = (i + 1) % m_PartCount)
                {
                    int size = TurnSize(random, position);
                    position += size;
                    sizes[i] += size;
                }
                m_PartSize = sizes;
            }
            return m_PartSize[part];
        }

        /// <summary>
        /// 从头重新分片，跳过 position 之前的字节；position 落在一轮中间时，该轮剩下的字节作为该分片的下一段
        /// </summary>
        /// <returns>position 处的字节所属的分片</returns>
        public int Seek(long position)
        {
            m_Random = new Random(m_Seed);
            m_Position = 0;
            m_Partial = 0;
            NextPartIndex = 0;
            m_Pending = new Queue<int>[m_PartCount];
            for (int i = 0; i < m_PartCount; i++) m_Pending[i] = new Queue<int>();

            while (m_Position < Math.Min(position, m_Length))
            {
                int size = TurnSize(m_Random, m_Position);
                m_Position += size;
                // Example with rounds of 3 and 4: Seek(5) passes the first round to reach 3, then
                // reaches 7, which is past 5. That leaves m_Partial at 2 and returns part 1, so
                // the next Next(1) returns 2. Seek(7) instead ends exactly on a round boundary and
                // returns part 0.
                if (m_Position > position)
                {
                    m_Partial = (int)(m_Position - position);
                    break;
                }
                NextPartIndex = (NextPartIndex + 1) % m_PartCount;
            }
            return NextPartIndex;
        }
    }
}
