/*
 * Shows a list of strings as one comma-separated line for editing and splits the edited text back
 * into a trimmed list without empty entries; any value other than List<string> shows as empty
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ScreenGenieConfigEditor.Converters
{
    public sealed class StringListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not List<string> items)
            {
                return string.Empty;
            }

            return string.Join(", ", items);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null text gives an empty list.
            return (value as string ?? string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToList();
        }
    }
}
