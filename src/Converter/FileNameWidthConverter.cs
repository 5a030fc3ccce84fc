/*
 * Shortens a file name to fit a given pixel width, keeping its extension and putting "..." before
 * it. The name, the ellipsis and the extension are each measured with FormattedText in the bound
 * font family and size. The longest leading part of the name that fits alongside them is kept, and
 * a name that already fits is returned unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace GarlaRel.Converter
{
    public class FileNameWidthConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects five values in order: text, font family, font size, available width, brush. Any
        /// other count, or a value not resolved yet, leaves the target unchanged.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
            {
                return Binding.DoNothing;
            }
            if (values.Length != 5 || values[0] == null || values[0] == DependencyProperty.UnsetValue
                || !(values[1] is FontFamily) || !(values[2] is double) || !(values[3] is double))
            {
                return Binding.DoNothing;
            }
            string filename = values[0].ToString();
            FontFamily fontFamily = values[1] as FontFamily;
            double fontSize = (double)values[2];
            double width = (double)values[3];

            //这里的控件需要有长度
            if (double.IsInfinity(width) || double.IsNaN(width))
            {
                // With an infinite or NaN width there is no finite limit to measure against, so
                // the target is kept until a finite width is bound.
                return Binding.DoNothing;
            }

            Brush brush = values[4] as Brush;
            FormattedText text = new FormattedText(filename, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(fontFamily.ToString()), fontSize, brush);

            if (text.WidthIncludingTrailingWhitespace > width)
            {
                double ellipsisWidth = new FormattedText("...", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(fontFamily.ToString()), fontSize, brush).WidthIncludingTrailingWhitespace;
                string ext = System.IO.Path.GetExtension(filename);
                double extWidth = new FormattedText(ext, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(fontFamily.ToString()), fontSize, brush).WidthIncludingTrailingWhitespace;

                // Walks the prefix length down from two under the name length until prefix,
                // ellipsis and extension fit together. Example: "report_final.docx" has 17
                // characters; at 7 px each that is 119 px, over a 100 px width. "..." is 21 px and
                // ".docx" is 35 px, so the prefix must stay within 44 px and i stops at 6, giving
                // "report....docx". If even an empty prefix does not fit, the name comes back
                // unchanged.
                for (int i = filename.Length - 2; i >= 0; i--)
                {
                    if (new FormattedText(
                        filename.Substring(0, i),
                        System.Globalization.CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(fontFamily.ToString()),
                        fontSize,
                        brush).WidthIncludingTrailingWhitespace + ellipsisWidth + extWidth <= width)
                    {
                        filename = filename.Substring(0, i) + "..." + ext;
                        break;
                    }
                }
            }
            return filename;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
