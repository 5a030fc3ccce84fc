/*
 * Turns a bool binding value into a brush: true gives opaque white and false the opaque blue of
 * the else branch. Only the forward direction is supported, since ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace GarlaRel.Converter
{
    class Bool2ColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
       System.Globalization.CultureInfo culture)
        {
            // Stays null when the value is null or not a bool, so the binding then receives null
            // rather than a brush.
            SolidColorBrush scb = null;
            if (value != null)
            {
                try
                {
                    // A non-bool value makes this cast throw; the exception is logged and null is
                    // returned.
                    if ((bool)value)
                    {
                        scb = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));//白色
                    }
                    else
                    {
                        scb = new SolidColorBrush(Color.FromArgb(255, 0, 145, 255));//天蓝
                    }
                }
                catch (Exception ex)
                {
                    string strLog = string.Format("Bool2ColorConverter {0}", ex.ToString());
                    TS.Common.Helper.LogHelper.WriteLog(TS.Common.Enums.LogType.TS, strLog);
                }
            }
            return scb;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
