/*
 * Turns each character of a string into its character code, formatted with a numeric format string
 * and joined by the separator.
 */
namespace FlexControl
{
	public class StringFormat
	{
		#region Public Methodss
		public static string Format(string input, string format, string separator)
		{
			if (format == null)
			{
				return input;
			}

			string result = "";
			for (int i = 0; i < input.Length; i++)
			{
				if (i != 0)
					result += separator;

				// For example, "AB" with format "X2" and separator " " gives "41 42".
				int code = input[i];
				result += code.ToString(format);
			}

			return result;
		}
		#endregion //Public Methodss
	} //StringFormat
}
