/*
 * Maps a bool to Visibility, Visible for true and Collapsed for false. The converter parameter
 * string "Reverse" inverts the input first. Null or non-bool input yields Collapsed, and only the
 * forward direction is supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace GarlaRel.Converter
{
    class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This default is returned for null input and when the cast below throws.
            Visibility visibility = Visibility.Collapsed;
            if (value != null)
            {
                try
                {
                    bool boolV = (bool)value;
                    // Any other parameter, including null or a non-string, leaves the value as is.
                    // For example, true with "Reverse" becomes false and gives Collapsed.
                    if (parameter != null && parameter as string == "Reverse")
                    {
                        boolV = !boolV;
                    }
                    if (boolV)
                    {
                        visibility = Visibility.Visible;
                    }
                    else if(!boolV)
                    {
                        visibility = Visibility.Collapsed;
                    }
                }
                catch (Exception ex)
                {
                    string strLog = string.Format("BooleanToVisibilityConverter {0}", ex.ToString());
                    TS.Common.Helper.LogHelper.WriteLog(TS.Common.Enums.LogType.TS, strLog);
                }
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
