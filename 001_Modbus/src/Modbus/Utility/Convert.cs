using System;
using System.Text;

namespace Modbus.Utility
{
    /// <summary>
    /// Преобразования между регистрами Modbus, байтами ответов и значениями.
    /// <para>
    /// Регистр (16 бит) в кадре идёт старшим байтом вперёд (big-endian), как передаёт Modbus.
    /// 32-битные значения из/в 2 регистра - младшим словом вперёд (CDAB): GetDWord(int/float/uint),
    /// GetDWord(byte[]), GetFloat, GetWord32, GetWords(uint). Поэтому [0] из GetDWord(v) -
    /// младшее слово, и запись одного регистра передаёт 16-битное значение.
    /// </para>
    /// <para>
    /// 64-битные значения в 4 регистрах (GetWords(ulong), GetDDWord, GetByteModbusInvert) -
    /// старшим словом вперёд, весь байтовый ряд big-endian.
    /// </para>
    /// <para>
    /// Методы *Ind читают структуры функции 65 - little-endian.
    /// </para>
    /// <para>
    /// Время: FromUnixTime - миллисекунды, FromUnixTimeSec и ToEpochTime - секунды от
    /// 1970-01-01 UTC; возвращается местное время (Kind Local), ToEpochTime переводит в UTC
    /// (Unspecified считается местным), так что ToEpochTime и FromUnixTimeSec обратимы.
    /// </para>
    /// <para>
    /// Строки - в Encoding.Default, как у карт устройств (кодовая страница ANSI в .NET Framework,
    /// UTF-8 в .NET Core), 2 байта на регистр, первый байт - старший.
    /// </para>
    /// </summary>
    public static class Convert
    {
        private static readonly Encoding TextEncoding = Encoding.Default;

        /// <summary>
        /// Слово из старшего и младшего байта.
        /// </summary>
        public static ushort GetWord(byte hi, byte lo)
        {
            return (ushort)((hi << 8) | lo);
        }

        /// <summary>
        /// Регистр (big-endian) по смещению off.
        /// </summary>
        public static ushort GetWord(byte[] d, int off)
        {
            return GetWord(d[off], d[off + 1]);
        }

        /// <summary>
        /// 16 бит little-endian по смещению off.
        /// </summary>
        public static ushort GetWordInv(byte[] d, int off)
        {
            return GetWord(d[off + 1], d[off]);
        }

        /// <summary>
        /// 32 бита из 2 регистров, младшее слово первым (CDAB).
        /// </summary>
        public static int GetDWord(byte[] d, int off)
        {
            return (int)GetWord32(d, off);
        }

        /// <summary>
        /// Значение в 2 регистра: [0] - младшее слово, [1] - старшее.
        /// </summary>
        public static ushort[] GetDWord(int v)
        {
            return GetWords((uint)v);
        }

        /// <summary>
        /// Биты float (IEEE 754) в 2 регистра, младшее слово первым. Обратное GetFloat.
        /// </summary>
        public static ushort[] GetDWord(float v)
        {
            return GetWords((uint)BitConverter.ToInt32(BitConverter.GetBytes(v), 0));
        }

        /// <summary>
        /// Значение в 2 регистра: [0] - младшее слово, [1] - старшее.
        /// </summary>
        public static ushort[] GetDWord(uint v)
        {
            return GetWords(v);
        }

        /// <summary>
        /// 32 бита little-endian по смещению off.
        /// </summary>
        public static int GetDWordInd(byte[] d, int off)
        {
            return d[off] | (d[off + 1] << 8) | (d[off + 2] << 16) | (d[off + 3] << 24);
        }

        /// <summary>
        /// 64 бита big-endian (4 регистра, старший первым) по смещению off.
        /// </summary>
        public static ulong GetDDWord(byte[] d, int off)
        {
            ulong res = 0;
            for (int i = 0; i < 8; i++)
                res = (res << 8) | d[off + i];
            return res;
        }

        /// <summary>
        /// 64 бита little-endian по смещению off.
        /// </summary>
        public static ulong GetDDWordInd(byte[] d, int off = 0)
        {
            ulong res = 0;
            for (int i = 7; i >= 0; i--)
                res = (res << 8) | d[off + i];
            return res;
        }

        /// <summary>
        /// float из 2 регистров, младшее слово первым. Обратное GetDWord(float).
        /// </summary>
        public static float GetFloat(byte[] d, int off)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(GetWord32(d, off)), 0);
        }

        /// <summary>
        /// float little-endian по смещению off.
        /// </summary>
        public static float GetFloatInd(byte[] d, int off)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(GetDWordInd(d, off)), 0);
        }

        /// <summary>
        /// 32 бита из 2 регистров, младшее слово первым (CDAB).
        /// </summary>
        public static uint GetWord32(byte[] d, int off)
        {
            return (uint)(GetWord(d, off + 2) << 16) | GetWord(d, off);
        }

        /// <summary>
        /// Значение в 2 регистра: [0] - младшее слово, [1] - старшее. Обратное GetDWord(byte[]).
        /// </summary>
        public static ushort[] GetWords(uint v)
        {
            return new ushort[] { (ushort)(v & 0xFFFF), (ushort)(v >> 16) };
        }

        /// <summary>
        /// 64 бита в 4 регистра, старшее слово первым.
        /// Обратное GetDDWordInd(GetByteModbusInvert(...)).
        /// </summary>
        public static ushort[] GetWords(ulong v)
        {
            return new ushort[] { (ushort)(v >> 48), (ushort)(v >> 32), (ushort)(v >> 16), (ushort)v };
        }

        /// <summary>
        /// Строка в регистры, 2 байта на регистр (первый - старший). Строку дополняет нулями
        /// вызывающий. Обратное GetString(byte[]).
        /// </summary>
        public static ushort[] GetDWords(string s)
        {
            byte[] bytes = TextEncoding.GetBytes(s);
            ushort[] res = new ushort[(bytes.Length + 1) / 2];
            for (int i = 0; i < res.Length; i++)
            {
                byte lo = (2 * i + 1 < bytes.Length) ? bytes[2 * i + 1] : (byte)0;
                res[i] = GetWord(bytes[2 * i], lo);
            }
            return res;
        }

        /// <summary>
        /// 4 байта little-endian.
        /// </summary>
        public static byte[] GetByte(int v)
        {
            return new byte[] { (byte)v, (byte)(v >> 8), (byte)(v >> 16), (byte)(v >> 24) };
        }

        /// <summary>
        /// 2 байта little-endian.
        /// </summary>
        public static byte[] GetByte(ushort v)
        {
            return new byte[] { (byte)v, (byte)(v >> 8) };
        }

        /// <summary>
        /// Меняет местами байты каждого регистра: бит i ряда регистров - бит i%8 байта i/8.
        /// null - null.
        /// </summary>
        public static byte[] GetByteModbus(byte[] d)
        {
            if (d == null)
                return null;
            byte[] res = (byte[])d.Clone();
            for (int i = 0; i + 1 < res.Length; i += 2)
            {
                res[i] = d[i + 1];
                res[i + 1] = d[i];
            }
            return res;
        }

        /// <summary>
        /// Обратный порядок байт: 4 регистра (старший первым) дают 64 бита little-endian для
        /// GetDDWordInd. null - null.
        /// </summary>
        public static byte[] GetByteModbusInvert(byte[] d)
        {
            if (d == null)
                return null;
            byte[] res = (byte[])d.Clone();
            Array.Reverse(res);
            return res;
        }

        /// <summary>
        /// Байты в строку (UTF-8); нули сохраняются.
        /// </summary>
        public static string GetString(byte[] d)
        {
            return TextEncoding.GetString(d);
        }

        /// <summary>
        /// count байт с off в строку (UTF-8); нули сохраняются.
        /// </summary>
        public static string GetString(byte[] d, int off, int count)
        {
            return TextEncoding.GetString(d, off, count);
        }

        /// <summary>
        /// Миллисекунды от 1970-01-01 UTC в местное время. Вне диапазона DateTime - DateTime(0).
        /// </summary>
        public static DateTime FromUnixTime(ulong t)
        {
            if (t > (ulong)DateTimeOffset.MaxValue.ToUnixTimeMilliseconds())
                return new DateTime(0);
            return DateTimeOffset.FromUnixTimeMilliseconds((long)t).LocalDateTime;
        }

        /// <summary>
        /// Секунды от 1970-01-01 UTC в местное время. Вне диапазона DateTime - DateTime(0).
        /// </summary>
        public static DateTime FromUnixTimeSec(ulong s)
        {
            if (s > (ulong)DateTimeOffset.MaxValue.ToUnixTimeSeconds())
                return new DateTime(0);
            return DateTimeOffset.FromUnixTimeSeconds((long)s).LocalDateTime;
        }

        /// <summary>
        /// Секунды от 1970-01-01 UTC (Unspecified считается местным временем); до 1970 - 0.
        /// </summary>
        public static ulong ToEpochTime(DateTime t)
        {
            long s = new DateTimeOffset(t.ToUniversalTime()).ToUnixTimeSeconds();
            return s < 0 ? 0 : (ulong)s;
        }
    }
}
