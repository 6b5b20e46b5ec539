/*
 * Turns a bound string into an absolute Uri, or null for null, non-string or blank input;
 * conversion back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DorraTro.Common.Converter
{
	class StringToUriConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string text = value as string;
			if (text != null && !string.IsNullOrWhiteSpace(text))
			{
				// Relative or malformed text throws UriFormatException.
				return new Uri(text, UriKind.Absolute);
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
