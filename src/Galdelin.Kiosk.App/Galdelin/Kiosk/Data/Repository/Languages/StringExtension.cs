/*
 * Turns numeric character references such as "&#65;" into their characters ("A") in translated
 * text.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;

namespace Galdelin.Kiosk.Data.Repository.Languages
{
	public static class StringExtension
	{
		public static string ReplaceCharacterCodeToSymbols(this string text)
		{
			StringBuilder stringBuilder = new StringBuilder(text);
			// The group spans two to four characters. Each distinct match is replaced everywhere
			// at once, and one whose group does not convert to a char is left unchanged.
			Regex regex = new Regex("&#(.[0-9]{1,3});");
			foreach (Match item in regex.Matches(text).OfType<Match>().Distinct(new MatchComparer()))
			{
				try
				{
					stringBuilder.Replace(item.Value, Convert.ToChar(int.Parse(item.Groups[1].Value)).ToString());
				}
				catch
				{
				}
			}
			return stringBuilder.ToString();
		}
	}

	/// <summary>
	/// Matches with equal text count as equal, so Distinct handles each reference only once.
	/// </summary>
	internal class MatchComparer : IEqualityComparer<Match>
	{
		public bool Equals(Match a, Match b)
		{
			return a.Value == b.Value;
		}

		public int GetHashCode(Match match)
		{
			return match.Value.GetHashCode();
		}
	}
}
