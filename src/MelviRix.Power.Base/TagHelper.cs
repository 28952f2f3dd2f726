/*
 * Builds result descriptions and a packed result buffer. MakeTagInfo stamps each TagInfo with the
 * running tag index and advances it, so successive calls number the tags 0, 1, 2. TagDataHelper
 * writes each value as 8 bytes at a running offset. Its provider overloads also report a status
 * for that tag index and advance it. When both counters start at 0, tag k sits at byte offset 8k.
 */
using System;
using MelviRix.Data.Core;

namespace MelviRix.Power.Base
{
    /// <summary>
    /// TagInfo 的数据类型
    /// </summary>
    public static class MeasureDataType
    {
        /// <summary>
        /// Type code stored in TagInfo.Type.
        /// </summary>
        public const byte F32 = 4;
    }

    public static class TagInfoHelper
    {
        public static TagInfo MakeTagInfo(ref int tagIndex, string name, string comment, string unit, byte type, double min, double max, bool flag = false)
        {
            TagInfo tag = new TagInfo()
            {
                Index = tagIndex,
                Name = name,
                Comment = comment,
                Unit = unit,
                Type = type,
                Min = min,
                Max = max,
                Flag = flag
            };
            // Passed by ref so the caller's counter moves on for the next tag.
            tagIndex++;
            return tag;
        }
    }

    /// <summary>
    /// 每个数值以 8 字节写入 buffer 的 index 处
    /// </summary>
    public static class TagDataHelper
    {
        public static void MakeDataBuffer(double value, byte[] buffer, ref int index)
        {
            // Byte order follows the machine (BitConverter.IsLittleEndian). The buffer needs 8
            // free bytes at index, or CopyTo throws.
            BitConverter.GetBytes(value).CopyTo(buffer, index);
            index += sizeof(double);
        }

        public static void MakeDataBuffer(IDataProvider provider, double value, byte[] buffer, ref int index, ref int tagIndex, DataStatus status)
        {
            MakeDataBuffer(value, buffer, ref index);
            // With a null provider the value is still written and tagIndex still advances, so the
            // numbering stays in step with the buffer.
            if (provider != null)
            {
                provider.SetDataStatus(tagIndex, status);
            }
            tagIndex++;
        }

        public static void MakeDataBufferWithRange(IDataProvider provider, double max, double min, double value, byte[] buffer, ref int index, ref int tagIndex, DataStatus status)
        {
            // Clamps the value before writing. With min 0 and max 100, 150 becomes 100 and -5
            // becomes 0. NaN passes through Math.Min and Math.Max unchanged. If max < min, the
            // result is max.
            MakeDataBuffer(provider, System.Math.Min(max, System.Math.Max(min, value)), buffer, ref index, ref tagIndex, status);
        }
    }
}
