namespace BelraVex.ObmeRix.Unicode
{
	/// <summary>
	/// Tells whether bytes are well-formed UTF-8 (plain ASCII is too); the editor reads any other
	/// file in the system's default code page.
	/// </summary>
	public static class Utf8Checker
	{
		public static bool IsUtf8(byte[] buffer, int length)
		{
			int i = 0;
			while (i < length)
			{
				byte b = buffer[i];
				int following;
				if (b < 0x80)
					following = 0;
				else if (b >= 0xC2 && b <= 0xDF)
					following = 1;
				else if (b >= 0xE0 && b <= 0xEF)
					following = 2;
				else if (b >= 0xF0 && b <= 0xF4)
					following = 3;
				else
					return false;

				if (i + following >= length && following > 0)
					return false;
				for (int k = 1; k <= following; k++)
				{
					if ((buffer[i + k] & 0xC0) != 0x80)
						return false;
				}
				i += following + 1;
			}
			return true;
		}
	}
}
