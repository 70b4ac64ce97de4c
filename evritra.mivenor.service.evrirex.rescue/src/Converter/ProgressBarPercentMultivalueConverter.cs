/*
 * Turns a maximum, minimum and current value from a multi-binding into a whole-number percentage
 * string for display, and falls back to "0 %" on any missing or unparsable input.
 */
using System;
using System.Windows.Data;

namespace evritra.mivenor.service.evrirex.rescue.Converter
{
    public class ProgressBarPercentMultivalueConverter : IMultiValueConverter
    {
        /// <summary>
        /// MaximumValue,MinimumValue,CurrentValue
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length != 3)
            {
                return "0 %";
            }
            foreach (var v in values)
            {
                if (v == null)
                {
                    return "0 %";
                }
            }
            double maxValue = 0;
            // Each value is parsed from its ToString text using the current thread culture, not
            // the culture argument, so both boxed numbers and numeric strings are accepted.
            if (!double.TryParse(values[0].ToString(), out maxValue))
            {
                return "0 %";
            }
            double minValue = 0;
            if (!double.TryParse(values[1].ToString(), out minValue))
            {
                return "0 %";
            }
            double currentValue = 0;
            if (!double.TryParse(values[2].ToString(), out currentValue))
            {
                return "0 %";
            }
            // This is checked before the range, so a current value at or above the maximum gives
            // "100 %" even when the maximum equals the minimum.
            if (currentValue >= maxValue)
            {
                return "100 %";
            }
            var temp = maxValue - minValue;
            // This guards the division below against zero; a current value under the minimum still
            // gets through and yields a negative percentage, e.g. min 100, max 200, current 50
            // gives "-50 %".
            if (temp == 0)
            {
                return "0 %";
            }
            // The result is rounded to a whole number. For example, max 200, min 100 and current
            // 150 give (150 - 100) / 100 * 100 = "50 %".
            return string.Format("{0} %", Math.Round((currentValue - minValue) / temp * 100));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
