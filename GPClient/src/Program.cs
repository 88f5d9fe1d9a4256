/*
 * Console harness that drives RandomSplit with fixed inputs and times two of its operations. It
 * first prints 100 values from a Random seeded with 123, which repeat on every run. It then pulls
 * lengths round-robin from a two-part RandomSplit over halfSize, seeks it to seek and times that
 * call. Finally it sums lengths from a three-part RandomSplit until they reach buf - seek, timing
 * the loop. Output goes only to the console, and it waits for input before returning.
 */
using System;
using System.Windows.Forms;
using GPCommon;
using GPProtocol;
using GPClientCommon;

namespace GPClient
{
    class Program
    {

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            //测试随机碎片编码
            Random random = new Random(123);
            for (int i = 0; i < 100; i++)
            {
                Console.Write(random.Next(1, 4));
            }
            long buf = 1147013288;
            long seek = 1147013229;
            long halfSize = 201679;
            int chunk = 96591;
            int partCount = 2;
            long seek1 = 0;
            long[] p1total = new long[partCount];
            long lenght = 0;
            RandomSplit p1rs = new RandomSplit(chunk, 1, 4, partCount, halfSize);
            // The loop ends only when the running sum lands exactly on halfSize.
            while(seek1 != halfSize)
            {
                for (int i = 0; i < partCount; i++)
                {
                    lenght = p1rs.Next(i);
                    seek1 += lenght;
                    p1total[i] += lenght;
                }
            }

            DateTime start = DateTime.Now;
            int p1index = p1rs.Seek(seek);
            Console.WriteLine(DateTime.Now - start);

            RandomSplit p2rs = new RandomSplit(1, 1, 4, 3, buf);
            int offset = p1rs.Next(p1rs.NextPartIndex);
            offset = p1rs.Next(p1rs.NextPartIndex);
            start = DateTime.Now;
            long total2 = 0;
            bool running = true;
            while (running)
            {
                for (int i = 0; i < 3; i++)
                {
                    total2 += p2rs.Next(i);
                    // With these constants the stopping point is buf - seek = 59.
                    if (total2 >= buf - seek)
                    {
                        running = false;
                        break;
                    }
                }
            }
            Console.WriteLine(DateTime.Now - start);
            Console.Read();
            return;
        }
    }
}
