/*
 * Answers whether the bound BootGuideType matches the step named by the converter parameter.
 * "StepOne", "StepTwo" and "StepThree" pair with BGT_ONE, BGT_TWO and BGT_THREE, and any other
 * parameter string gives false.
 */
using GarlaRel.Models;
using System;
using System.Windows;
using System.Windows.Data;

namespace GarlaRel.Converter
{
    class BootGuideType2CheckConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // False is returned for a null value or parameter, an unknown parameter, a mismatched
            // step, or a value that fails the cast, with the cast failure logged.
            bool bResult = false;
            if (value != null && parameter != null)
            {
                try
                {
                    BootGuideType bootType = (BootGuideType)value;
                    string strParameter = parameter as string;
                    // Example: value BGT_TWO with parameter "StepTwo" gives true, and with
                    // "StepOne" gives false. The string comparison is exact and case-sensitive.
                    if ("StepOne" == strParameter && BootGuideType.BGT_ONE == bootType)
                    {
                        bResult = true;
                    }
                    else if ("StepTwo" == strParameter && BootGuideType.BGT_TWO == bootType)
                    {
                        bResult = true;
                    }
                    else if ("StepThree" == strParameter && BootGuideType.BGT_THREE == bootType)
                    {
                        bResult = true;
                    }
                }
                catch (Exception ex)
                {
                    string strLog = string.Format("BootGuideType2CheckConverter {0}", ex.ToString());
                    TS.Common.Helper.LogHelper.WriteLog(TS.Common.Enums.LogType.TS, strLog);
                }
            }
            return bResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
