/*
 * Formats DateTime values as unquoted date, time and timestamp text for SQL. InvariantCulture
 * keeps the digits and separators fixed whatever the thread culture is.
 */
using System;
using System.Globalization;

namespace Market.Lib.Functions
{
    /// <summary>
    /// Formatos de data/hora para SQL (sem as aspas)
    /// </summary>
    public static class DateTimeHelper
    {
        public static string FormatoDataDB(DateTime value)
        {
            return value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string FormatoHoraDB(DateTime value)
        {
            // HH is the 24-hour clock, and no fractional seconds are written.
            return value.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string FormatoDataHoraDB(DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
