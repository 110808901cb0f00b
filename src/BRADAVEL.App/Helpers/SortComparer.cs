using System;
using System.Collections.Generic;
using System.Globalization;

namespace BRADAVEL.App.Helpers
{
    /// <summary>
    /// Natural order for codes and names: runs of digits compare as numbers, so "1.2.9" comes
    /// before "1.2.10" and "A2" before "A10". Other text compares case-insensitively in the
    /// current culture. Null comes first, and two numbers compare by value.
    /// </summary>
    public class SortComparer : IComparer<object>
    {
        public int Compare(object x, object y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            if (IsNumber(x) && IsNumber(y))
            {
                return Convert.ToDouble(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(y, CultureInfo.InvariantCulture));
            }

            return CompareNatural(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture));
        }

        private static bool IsNumber(object value)
        {
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        private static int CompareNatural(string x, string y)
        {
            int i = 0, j = 0;

            while (i < x.Length && j < y.Length)
            {
                var xDigits = IsDigit(x[i]);
                var yDigits = IsDigit(y[j]);
                var xEnd = ChunkEnd(x, i, xDigits);
                var yEnd = ChunkEnd(y, j, yDigits);
                var xChunk = x.Substring(i, xEnd - i);
                var yChunk = y.Substring(j, yEnd - j);

                var result = xDigits && yDigits
                    ? CompareDigits(xChunk, yChunk)
                    : string.Compare(xChunk, yChunk, StringComparison.CurrentCultureIgnoreCase);

                if (result != 0)
                {
                    return result;
                }

                i = xEnd;
                j = yEnd;
            }

            // When one is the start of the other, the shorter comes first, so "1.2" precedes
            // "1.2.1".
            if (i < x.Length)
            {
                return 1;
            }

            if (j < y.Length)
            {
                return -1;
            }

            // Equal apart from case or leading zeros: ordinal order keeps the result stable.
            return string.CompareOrdinal(x, y);
        }

        /// <summary>
        /// Compares digit runs by value without parsing, so runs of any length work.
        /// </summary>
        private static int CompareDigits(string x, string y)
        {
            x = x.TrimStart('0');
            y = y.TrimStart('0');

            if (x.Length != y.Length)
            {
                return x.Length.CompareTo(y.Length);
            }

            return string.CompareOrdinal(x, y);
        }

        private static int ChunkEnd(string text, int start, bool digits)
        {
            var end = start;
            while (end < text.Length && IsDigit(text[end]) == digits)
            {
                end++;
            }

            return end;
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }
    }
}
