/*
 * Generates 64-bit IDs under one lock from a millisecond counter, a machine-derived number and a
 * per-millisecond sequence. All state is static.
 */
using System;

namespace Calrebex.AuthCollection.Helper
{
    /// <summary>
    /// 雪花ID: 41位毫秒时间戳(自2020-01-01) + 10位机器号 + 12位序列号。
    /// State is static, so separate instances in one process never hand out the same ID.
    /// </summary>
    public class Snowflake
    {
        private static readonly long epoch = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks / TimeSpan.TicksPerMillisecond;
        /// <summary>
        /// Masked to the low 10 bits, so the value is 0–1023 and fits its field.
        /// </summary>
        private static readonly long workerId = Environment.MachineName.GetHashCode() & 0x3FF;
        private static readonly object idLock = new object();
        private static long lastTimestamp = -1;
        private static long sequence = 0;

        public long GetId()
        {
            lock (idLock)
            {
                long timestamp = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond - epoch;
                if (timestamp <= lastTimestamp)
                {
                    // 同一毫秒(或时钟回拨)内递增序列号, 用完后借用下一毫秒
                    sequence = (sequence + 1) & 0xFFF;
                    if (sequence == 0)
                    {
                        // After 4096 IDs in one millisecond the counter moves a millisecond ahead,
                        // so IDs may briefly run ahead of the clock.
                        lastTimestamp++;
                    }
                    timestamp = lastTimestamp;
                }
                else
                {
                    sequence = 0;
                }
                lastTimestamp = timestamp;
                // Timestamp 5, worker 1 and sequence 2 give (5<<22)|(1<<12)|2 = 20971520+4096+2 =
                // 20975618.
                return (timestamp << 22) | (workerId << 12) | sequence;
            }
        }
    }
}
