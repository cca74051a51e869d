/*
 * Splits a GS1 barcode string into fields by reading two-digit application identifiers (AIs) and
 * filling a Gs1Type. Parse walks an index through the string. Fixed-length AIs advance by a known
 * count. Variable-length AIs ask getElememtSize where their value ends: at the ASCII 29 group
 * separator, at the first later AI pattern, or at a length cap. Any exception stops parsing and
 * returns the fields filled so far.
 */
namespace Privemex.Framework
{
	public static class Gs1Parser
	{
		private static char groupSeparator = (char)29;
		//GS1 AIs OF PREDEFINED LENGTH (AI AND DATA) BY THEIR FIRST TWO DIGITS, ALL OTHERS END AT A GROUP SEPARATOR
		private static System.Collections.Generic.Dictionary<string, int> predefinedLengths = new System.Collections.Generic.Dictionary<string, int> {
			{ "00", 20 }, { "02", 16 }, { "03", 16 }, { "04", 18 }, { "12", 8 }, { "13", 8 }, { "14", 8 }, { "16", 8 }, { "18", 8 }, { "19", 8 }, { "20", 4 },
			{ "31", 10 }, { "32", 10 }, { "33", 10 }, { "34", 10 }, { "35", 10 }, { "36", 10 }, { "41", 16 } };

		public static Gs1Type Parse(string code)
		{
			int i = 0;
			Gs1Type gs1 = new Gs1Type { };
			try
			{
				while (i < code.Length)
				{
					int j = -1;
					// With fewer than two characters left, no AI can be read, so the fields parsed
					// so far are returned.
					if (i + 2 > code.Length) { return gs1; }

					switch (code.Substring(i, 2))
					{
						case "01":
							i = i + 2;
							gs1.gtin = code.Substring(i, 14);
							gs1.ean = code.Substring(i, 14);
							// A GTIN-14 with a leading zero becomes a 13-digit EAN, for example
							// "05901234123457" gives "5901234123457".
							if (gs1.ean.StartsWith("0")) { gs1.ean = gs1.ean.Substring(1, 13); }
							i = i + 14;
							break;

						case "10":
							i = i + 2;
							j = getElememtSize(code, i, 20, "17|21|11");
							gs1.batchOrLot = code.Substring(i, j).TrimEnd(groupSeparator);
							i = i + j;
							break;

						case "17":
							i = i + 2;
							// Only year and month are kept, so "251231" gives "2025/12", but all
							// six digits are skipped below.
							gs1.expiryDate = "20" + code.Substring(i, 2) + "/" + code.Substring(i + 2, 2);
							i = i + 6;
							break;

						case "21":
							i = i + 2;
							j = getElememtSize(code, i, 20, "10|17");
							gs1.serialNumber = code.Substring(i, j).TrimEnd(groupSeparator);
							i = i + j;
							break;

						case "11":
							i = i + 2;
							gs1.productionDate = "20" + code.Substring(i, 2) + "/" + code.Substring(i + 2, 2) + "/" + code.Substring(i + 4, 2);
							i = i + 6;
							break;

						case "15":
							i = i + 2;
							gs1.bestBefore = "20" + code.Substring(i, 2) + "/" + code.Substring(i + 2, 2);
							i = i + 6;
							break;

						default:
							// The stored lengths include the two AI digits, so "00" moves past 2
							// AI digits plus 18 data digits in one step.
							if (predefinedLengths.TryGetValue(code.Substring(i, 2), out j)) { i = i + j; break; }
							i = i + 2;
							// An empty lookup means an unknown variable AI ends only at a group
							// separator or at the end of the code.
							i = i + getElememtSize(code, i, code.Length - i, "");
							break;
					}
				}
				return gs1;
			}
			catch(System.Exception ex)
			{
				// Substring throws when a field runs past the end, and a partial result is still
				// returned.
				if (Engines.IsRunningInIde){new IdeaMessage().MessageBox("error parsing GS1" + "\n" + ex.Message, 10);}
				return gs1;
			}
		}

		private static int getElememtSize(string code, int aiIndex, int aiSize, string aiLookup = "10|17|21")
		{
			//USE AI RESTRICTED LENGTH (ELSE END CODE)				
			if (aiIndex + aiSize > code.Length)
			{ aiSize = code.Length - aiIndex; }

			//GET VALUE
			code = code.Substring(aiIndex, aiSize);

			//FIRST TRY FINDING SPECIAL CHAR
			int n = code.IndexOf(groupSeparator);
			// The separator is counted in the size so the caller's index moves past it, and
			// callers remove it with TrimEnd.
			if (n > -1) { return n + 1; } //Group Separator 

			//BETTER DON'T PARSE GLOBAL TRADE ITEM NUMBER (EAN/UPC)
			if (code.Length > 6 && aiLookup.Length > 0)
			{
				// The search skips the first six characters so AI-like digits near the start of a
				// value don't cut it. Adding 6 turns the match position back into an offset in the
				// slice: a match at 4 returns 10.
				var matches = System.Text.RegularExpressions.Regex.Matches(code.Substring(6), aiLookup);
				if (matches.Count > 0)
				{ return matches[0].Index + 6; }
			}
			return aiSize;
		}

		public class Gs1Type
		{
			public string ean { get; set; }
			public string gtin { get; set; }
			public string expiryDate { get; set; }
			public string serialNumber { get; set; }
			public string batchOrLot { get; set; }
			public string productionDate { get; set; }
			public string bestBefore { get; set; }
		}
	}
}
