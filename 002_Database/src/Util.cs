/*
 * Turns a digit string into a SQL fragment of strftime comparisons on the Birthday column,
 * choosing which date parts to match from the string's length. Every piece begins with OR, so the
 * result must be appended after an existing condition.
 */
using System;
using CommonLibs;

namespace Database
{
    public static class Util
    {
        /// <summary>
        /// int.Parse throws on non-numeric or out-of-range text. A zero or negative value, or a
        /// length other than 2, 4, 6 or 8, yields an empty string.
        /// </summary>
        public static string GetDateSearchConditionStatement(string text)
        {
            var conditionStatement = string.Empty;
            var value = int.Parse(text);
            if (value > 0)
            {
                // Length counts leading zeros and a sign, so "0315" takes the 4-digit branch: it
                // matches year '0315' OR (month '03' AND day '15').
                switch (text.Length)
                {
                    case 2:
                        conditionStatement += String.Format("OR strftime('%m', Birthday) = '{0:D2}' ", value);
                        conditionStatement += String.Format("OR strftime('%d', Birthday) = '{0:D2}'", value);
                        break;
                    case 4:
                        conditionStatement += String.Format("OR strftime('%Y', Birthday) = '{0:D4}' ", value);
                        conditionStatement += String.Format("OR (strftime('%m', Birthday) = '{0:D2}' AND strftime('%d', Birthday) = '{1:D2}')", value / 100, value % 100);
                        break;
                    case 6:
                        // "198705" gives value 198705, which splits into year 1987 and month 05.
                        conditionStatement += String.Format("OR (strftime('%Y', Birthday) = '{0:D4}' AND strftime('%m', Birthday) = '{1:D2}')", value / 100, value % 100);
                        break;
                    case 8:
                        // "19870315" splits into 1987, (195703 % 100 =) 03 and 15, all three
                        // required together.
                        conditionStatement += String.Format("OR (strftime('%Y', Birthday) = '{0:D4}'", value / 10000);
                        conditionStatement += String.Format(" AND strftime('%m', Birthday) = '{0:D2}'", (value / 100) % 100);
                        conditionStatement += String.Format(" AND strftime('%d', Birthday) = '{0:D2}')", value % 100);
                        break;
                }
            }

            return conditionStatement;
        }
    }
}
