/*
 * Tells whether a file's bytes are well-formed UTF-8. The file is read into one buffer, and
 * IsUtf8(buffer, length) then steps through it one encoded character at a time. IsValid checks
 * each lead byte and its continuation bytes and reports how many bytes to advance. The first
 * invalid sequence makes the result false.
 */
namespace Privemex.Framework
{
	public class Utf8Checker
	{
		/// <summary>
		/// Checks whether a passed file is valid UTF-8 or not 
		/// </summary>
		public bool IsUtf8(string fileName)
		{
			using (var reader = new System.IO.BufferedStream(System.IO.File.OpenRead(fileName)))
			{
				return IsUtf8(reader);
			}
		}

		/// <summary>
		/// Reads from the start into a 4096-byte buffer, and whenever a read fills it, doubles the
		/// size and reads again. A 5000-byte file fills 4096, then reads 5000 into 8192 and stops.
		/// </summary>
		private bool IsUtf8(System.IO.Stream stream)
		{
			int streamSize = 4096;
			byte[] buffer;
			int length;
			while (true)
			{
				buffer = new byte[streamSize];
				stream.Seek(0, System.IO.SeekOrigin.Begin);

				length = stream.Read(buffer, 0, streamSize);
				if (length < streamSize)
				{ break; }

				buffer = null;
				streamSize *= 2;
			}
			return IsUtf8(buffer, length);
		}

		private bool IsUtf8(byte[] buffer, int length)
		{
			// An empty buffer counts as valid; each step advances by the byte count IsValid
			// reports.
			int position = 0;
			int bytes = 0;
			while (position < length)
			{
				if (!IsValid(buffer, position, length, ref bytes)) { return false; }
				position += bytes;
			}
			return true;
		}

		private bool IsValid(byte[] buffer, int position, int length, ref int bytes)
		{
			if (length > buffer.Length) { throw new System.ArgumentException("Invalid length"); }
			if (position > length - 1) { bytes = 0; return true; }

			byte ch = buffer[position];
			if (ch <= 0x7F) { bytes = 1; return true; } //ASCII 7bit WILL PASS

#pragma warning disable 219
			// Lead bytes C0 and C1 are not accepted here, because they would only encode overlong
			// two-byte forms; they fall through to false.
			if (ch >= 0xc2 && ch <= 0xdf)
			{
				if (position > length - 2) { bytes = 0; return false; }
				if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0xbf) { bytes = 0; return false; }
				bytes = 2;
				return true;
			}

			if (ch == 0xe0)
			{
				if (position > length - 3) { bytes = 0; return false; }
				// After E0 the second byte must be A0–BF, which excludes overlong three-byte
				// forms.
				if (buffer[position + 1] < 0xA0 || buffer[position + 1] > 0xbf || buffer[position + 2] < 0x80 || buffer[position + 2] > 0xbf) { bytes = 0; return false; }
				bytes = 3;
				return true;
			}

			if (ch >= 0xe1 && ch <= 0xef)
			{
				if (position > length - 3) { bytes = 0; return false; }
				if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0xbf || buffer[position + 2] < 0x80 || buffer[position + 2] > 0xbf) { bytes = 0; return false; }
				bytes = 3;
				return true;
			}

			if (ch == 0xf0)
			{
				if (position > length - 4) { bytes = 0; return false; }
				// After F0 the second byte must be 90–BF, which excludes overlong four-byte forms.
				if (buffer[position + 1] < 0x90 || buffer[position + 1] > 0xbf || buffer[position + 2] < 0x80 || buffer[position + 2] > 0xbf || buffer[position + 3] < 0x80 || buffer[position + 3] > 0xbf) { bytes = 0; return false; }
				bytes = 4;
				return true;
			}

			if (ch == 0xf4)
			{
				if (position > length - 4) { bytes = 0; return false; }
				// After F4 the second byte must be 80–8F, which keeps code points at or below
				// U+10FFFF.
				if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0x8f || buffer[position + 2] < 0x80 || buffer[position + 2] > 0xbf || buffer[position + 3] < 0x80 || buffer[position + 3] > 0xbf) { bytes = 0; return false; }
				bytes = 4;
				return true;
			}

			if (ch >= 0xf1 && ch <= 0xf3)
			{
				if (position > length - 4) { bytes = 0; return false; }
				if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0xbf || buffer[position + 2] < 0x80 || buffer[position + 2] > 0xbf || buffer[position + 3] < 0x80 || buffer[position + 3] > 0xbf) { bytes = 0; return false; }
				bytes = 4;
				return true;
			}
#pragma warning restore 219

			// Any other byte, such as a stray continuation byte 80–BF or a byte F5–FF, is invalid.
			return false;
		}
	}
}
