using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;

namespace Privemex.Framework
{
    /// <summary>
    /// Conversions used all over the framework and its programs: database values, grid cells and texts
    /// become numbers, booleans, brushes and formatted strings. Null, DBNull and unreadable values give the type's default.
    /// </summary>
    public static class Extensions
    {
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        static string Clean(object value)
        {
            if (value == null || value == DBNull.Value) return "";
            return Convert.ToString(value, Invariant).Trim().Replace(",", "");
        }

        public static int ToInt(this object value)
        {
            if (value is int i) return i;
            string s = Clean(value);
            if (int.TryParse(s, NumberStyles.Integer, Invariant, out int result)) return result;
            if (double.TryParse(s, NumberStyles.Float, Invariant, out double d) && d >= int.MinValue && d <= int.MaxValue) return (int)d;
            if (bool.TryParse(s, out bool b)) return b ? 1 : 0;
            return 0;
        }

        public static int ToInt(this string value) => ToInt((object)value);

        public static long ToLong(this object value)
        {
            string s = Clean(value);
            if (long.TryParse(s, NumberStyles.Integer, Invariant, out long result)) return result;
            if (double.TryParse(s, NumberStyles.Float, Invariant, out double d) && d >= long.MinValue && d <= long.MaxValue) return (long)d;
            return 0;
        }

        public static long ToLong(this string value) => ToLong((object)value);

        public static double ToDouble(this object value)
        {
            if (value is double d) return d;
            string s = Clean(value);
            if (double.TryParse(s, NumberStyles.Float, Invariant, out double result)) return result;
            if (bool.TryParse(s, out bool b)) return b ? 1 : 0;
            return 0;
        }

        public static double ToDouble(this string value) => ToDouble((object)value);

        public static bool ToBool(this object value)
        {
            if (value is bool b) return b;
            string s = Clean(value);
            if (bool.TryParse(s, out bool result)) return result;
            if (double.TryParse(s, NumberStyles.Float, Invariant, out double d)) return d != 0;
            return false;
        }

        public static bool ToBool(this string value) => ToBool((object)value);

        /// <summary>The value in the given .NET format, e.g. IdeaSettings.NumberFormat or "0.00".</summary>
        public static string ToStringFormated(this double value, string format) => value.ToString(format, Invariant);

        /// <summary>The date as the framework writes it for SQL and caches, year first (yyyy/MM/dd), with HH:mm:ss when the time is wanted.</summary>
        public static string ToFormatedString(this DateTime value, bool withTime = true)
            => value.ToString(withTime ? "yyyy/MM/dd HH:mm:ss" : "yyyy/MM/dd", Invariant);

        /// <summary>Joins the items with the separator; quoted puts each item in single quotes (for SQL IN lists).</summary>
        public static string ToConcatenatedString<T>(this IEnumerable<T> items, bool quoted, string separator = ",")
            => string.Join(separator, items.Select(x => quoted ? "'" + Convert.ToString(x, Invariant).Replace("'", "''") + "'" : Convert.ToString(x, Invariant)));

        public static bool IsNumeric(this string value) => Engines.IsNumeric(value);

        public static bool IsRegexMatchExists(this string value, string pattern) => Engines.IsRegexMatchExists(value ?? "", pattern);

        /// <summary>Re-reads a UTF-8 text that was decoded with the system code page; a text that is already right
        /// (not code-page bytes, or not UTF-8 bytes) comes back unchanged.</summary>
        public static string ToUtf8(this string value)
        {
            if (value == null) return null;
            byte[] bytes = Encoding.Default.GetBytes(value);
            if (Encoding.Default.GetString(bytes) != value) return value;
            try { return new UTF8Encoding(false, true).GetString(bytes); }
            catch (DecoderFallbackException) { return value; }
        }

        public static Brush ToBrush(this Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>A brush from "#RRGGBB" or "#AARRGGBB"; black when the text is not a colour.</summary>
        public static Brush HexToBrush(this string hex)
        {
            try { return ((Color)ColorConverter.ConvertFromString(hex)).ToBrush(); }
            catch { return Brushes.Black; }
        }

        public static string BrushToHex(this Brush brush)
            => brush is SolidColorBrush solid ? solid.Color.ToString() : "";

        /// <summary>The colour with each channel moved towards white by factor (0..1).</summary>
        public static Color ToModifiedColor(this Color color, float factor)
        {
            byte Lift(byte c) => (byte)Math.Min(255, c + (255 - c) * factor);
            return Color.FromArgb(color.A, Lift(color.R), Lift(color.G), Lift(color.B));
        }

        public static Color ToColorLighter(this Color color, double factor) => color.ToModifiedColor((float)factor);

        public static byte[] Concat(this byte[] first, byte[] second)
        {
            var result = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, result, 0, first.Length);
            Buffer.BlockCopy(second, 0, result, first.Length, second.Length);
            return result;
        }

        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            var result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>Splits the bytes at every occurrence of the separator; empty parts are dropped.</summary>
        public static byte[][] Separate(this byte[] data, byte[] separator)
        {
            var parts = new List<byte[]>();
            int start = 0;
            for (int i = 0; i <= data.Length - separator.Length; i++)
            {
                bool match = true;
                for (int j = 0; j < separator.Length && match; j++) match = data[i + j] == separator[j];
                if (!match) continue;
                if (i > start) parts.Add(data.SubArray(start, i - start));
                start = i + separator.Length;
                i = start - 1;
            }
            if (start < data.Length) parts.Add(data.SubArray(start, data.Length - start));
            return parts.ToArray();
        }

        /// <summary>Redraws a text block at once.</summary>
        public static void Refresh(this TextBlock textBlock)
            => textBlock.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Render);

        public static string Translate(this string key) => TranslateExtension.Translate(key);

        public static string FormatString(this string format, params object[] args) => string.Format(format, args);

        /// <summary>The value with its floating-point noise dropped when it is a whole number (so 2.0000000001 prints as 2).</summary>
        public static double ToIntegralDoubleIfNoFraction(this double value)
        {
            double whole = Math.Round(value);
            return Math.Abs(value - whole) < 1e-9 ? whole : value;
        }

        /// <summary>Rounds to a multiple of toFraction (0.25 by default), up unless isIncrease is false.</summary>
        public static double Fix(this double amount, double toFraction = 0.25, bool isIncrease = true) => Engines.Fix(amount, toFraction, isIncrease);

        public static string GetSha256Hash(this string rawData) => Engines.GetSha256Hash(rawData);

        public static string HashString(this string password) => Engines.HashString(password);

        public static bool HashVerify(this string password, string hashedPassword) => Engines.HashVerify(password, hashedPassword);

        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public static long ToUnixTimeStamp(this DateTime time) => new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeSeconds();

        public static Color ToMediaColor(this System.Drawing.Color color) => Color.FromArgb(color.A, color.R, color.G, color.B);

        public static string ToIdeaBuf(this System.Data.DataTable table) => IdeaBuf.ToIdeaBuf(table);

        /// <summary>A copy of the table with only the given columns, in the given order.</summary>
        public static System.Data.DataTable DataTableSelectColumns(this System.Data.DataTable table, params int[] columns)
        {
            var result = new System.Data.DataTable(table.TableName);
            foreach (int c in columns) result.Columns.Add(table.Columns[c].ColumnName, table.Columns[c].DataType);
            foreach (System.Data.DataRow row in table.Rows)
                if (row.RowState != System.Data.DataRowState.Deleted) result.Rows.Add(columns.Select(c => row[c]).ToArray());
            return result;
        }

        /// <summary>Every outer item with its matching inner item, or default(TInner) when it has none.</summary>
        public static IEnumerable<TResult> LeftOuterJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner,
            Func<TOuter, TKey> outerKey, Func<TInner, TKey> innerKey, Func<TOuter, TInner, TResult> result)
            => outer.GroupJoin(inner, outerKey, innerKey, (o, matches) => new { o, matches })
                    .SelectMany(x => x.matches.DefaultIfEmpty(), (x, i) => result(x.o, i));

        /// <summary>Validates the control as Engines.IsVaildated does, showing captionControl when it fails.</summary>
        public static bool IsVaildated(this System.Windows.FrameworkElement control, controlsValidationEnum validation,
            System.Windows.FrameworkElement captionControl, System.Windows.FrameworkElement onFalseFocusGoesTo = null)
            => Engines.IsVaildated(control, validation, captionControl, onFalseFocusGoesTo);

        /// <summary>Shakes a window sideways, as a refused entry does (wrong password or PIN, a quantity not allowed); also for windows that are not IdeaWindows.</summary>
        public static void _ShakeWindow(System.Windows.Window window)
        {
            var shake = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames { Duration = TimeSpan.FromMilliseconds(400) };
            double left = window.Left;
            foreach (double offset in new double[] { -12, 12, -8, 8, -4, 4, 0 })
                shake.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(left + offset));
            window.BeginAnimation(System.Windows.Window.LeftProperty, shake);
        }
    }
}
