using System;
using System.Windows;
using System.Windows.Data;
using System.Text;
using System.IO;

namespace SELLELIN.Tools.Converters
{
    [ValueConversion(typeof(string), typeof(string), ParameterType = typeof(int))]
    public class LineLimiterConverter : IValueConverter
    {   
        /// <summary>
        /// Adds "..." at the end of text if there are too many lines.
        /// </summary>
        public bool ShowHint { get; set; }
        /// <summary>
        /// Hint text to show. Defaults to "..."
        /// </summary>
        public string Hint { get; set; }
        /// <summary>
        /// How many lines to clamp. If 0 or less, nothing is shown.
        /// </summary>
        public int NumLines { get; set; }

        /// <summary>
        /// Maximum number of characters to show. This includes the Hint if ShowHint is true. 
        /// Thus,  the actual amount of shown text will be between MaxChars and (MaxChars-Hint.Length)
        /// </summary>
        public int MaxChars { get; set; }

        public LineLimiterConverter()
        {
            Hint = "...";
            ShowHint = true;
            NumLines = 1;
            MaxChars = 5000;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            StringBuilder Retval = new StringBuilder();
            int Lines;
            // An IConvertible ConverterParameter, such as the string "3" from XAML, overrides
            // NumLines. A non-numeric string makes Convert.ToInt32 throw.
            if (parameter is IConvertible)
                Lines = System.Convert.ToInt32(parameter);
            else
                Lines = NumLines;
            StringReader reader = new StringReader(value == null ? string.Empty : value.ToString());
            int curLine = 0;
            bool AreThereMore = false;
            // With zero or fewer lines the result is empty and carries no hint, since nothing was
            // read.
            if (Lines > 0)
            {
                string line = reader.ReadLine();
                while (line != null)
                {
                    curLine++;
                    // Kept lines before the last get a newline. The last kept line gets none, and
                    // one more line is read only to learn whether text was cut. For example,
                    // "a\nb\nc" with 2 lines gives "a", a newline, "b" and then the hint.
                    if (curLine < Lines)
                    {
                        Retval.AppendLine(line);
                        line = reader.ReadLine();
                    }
                    else
                    {
                        Retval.Append(line);
                        line = reader.ReadLine();
                        AreThereMore = line != null;
                        break;
                    }
                }
            }
            
            int maxChar = MaxChars;
            if (ShowHint)
                maxChar -= Hint.Length;
            // Room is reserved for the hint: MaxChars 5000 with "..." leaves 4997 characters of
            // text. The budget never drops below zero.
            maxChar = Math.Max(0, maxChar);
            if (Retval.Length > maxChar)
            {
                // Cutting by length also counts as more text, so the hint is appended.
                Retval.Length = maxChar;
                AreThereMore = true;
            }
            if (AreThereMore && ShowHint)
                Retval.Append(Hint);
            return Retval.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Can't convert back; data lost in original conversion.");
        }
    }
}
