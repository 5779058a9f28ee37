/*
 * Static helpers for UI text. They strip bracketed markers, fill [var:key] tokens, cut text to a
 * pixel width with an ellipsis, format numbers with the current localization culture, sort links
 * by scheme and turn seconds into hh:mm:ss timers. The methods keep no state. The enum-based timer
 * overload picks a format string and passes it to the string-based overload.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Localization;
using UnityEngine;

namespace Utils
{
	public static class StringProcessor
	{
		public enum URLType
		{
			NotValid,
			WelsaRix,
			ClassicURL
		}

		public enum TimeSpanFormat
		{
			NONE,
			hhmmss
		}

		public static string RemoveMarkers(string str)
		{
			// Matches a '[' up to the next ']' plus any whitespace after it, so "[b] Hello"
			// becomes "Hello".
			Regex regex = new Regex("\\[[^\\]]*\\]\\s*");
			return regex.Replace(str, string.Empty);
		}

		public static string RemplaceNewLine(string str)
		{
			// Turns the two-character sequence backslash plus n, as stored in text data, into a
			// real line break.
			return str.Replace("\\n", "\n");
		}

		public static string FormatCustomizableString(string text, Dictionary<string, string> customValues)
		{
			foreach (KeyValuePair<string, string> keyValuePair in customValues)
			{
				// Each key is matched literally as [var:key]; tokens with no matching key stay in
				// the text unchanged.
				text = text.Replace("[var:" + keyValuePair.Key + "]", keyValuePair.Value);
			}
			return text;
		}

		public static string ApplyEllipsis(string text, GUIStyle style, float maxWidth)
		{
			float x = style.CalcSize(new GUIContent("...")).x;
			float x2 = style.CalcSize(new GUIContent(text)).x;
			if (x2 > maxWidth)
			{
				int i;
				// Grows the prefix one character at a time until it would overflow the width left
				// after the ellipsis; i then counts the characters that still fit. Example:
				// maxWidth 100 and "..." 12 wide stops at the first prefix wider than 88 and keeps
				// one character fewer.
				for (i = 0; i < text.Length; i++)
				{
					float x3 = style.CalcSize(new GUIContent(text.Substring(0, i + 1))).x;
					if (x3 > maxWidth - x)
					{
						break;
					}
				}
				return text.Substring(0, i) + "...";
			}
			return text;
		}

		public static string FormatScore(int score)
		{
			// N0 adds the culture's group separators and drops decimals, so 12345 becomes "12,345"
			// under en-US.
			return score.ToString("N0", LocalizationManager.Instance.GetCurrentCulture());
		}

		public static string FormatCalories(double calories)
		{
			return calories.ToString("F2", LocalizationManager.Instance.GetCurrentCulture());
		}

		public static string FormatThousands(int value)
		{
			return value.ToString("N0", LocalizationManager.Instance.GetCurrentCulture());
		}

		public static string FormatThousands(string value)
		{
			int parsed = 0;
			// Non-numeric or out-of-range input is logged and returned as it was given.
			if (int.TryParse(value, out parsed))
			{
				return FormatThousands(parsed);
			}
			Debug.Log("Cannot format string, are you sure you're passing a right int ?");
			return value;
		}

		public static string FormatCoinPrice(int price)
		{
			return FormatThousands(price);
		}

		public static URLType URIType(string linkToParse, out Uri uri)
		{
			// Only absolute URIs pass; a relative link counts as NotValid.
			if (!Uri.TryCreate(linkToParse, UriKind.Absolute, out uri))
			{
				Debug.LogError("Failed to parse URI: " + linkToParse);
				return URLType.NotValid;
			}
			if (uri.Scheme.Equals("welsarix", StringComparison.OrdinalIgnoreCase))
			{
				return URLType.WelsaRix;
			}
			return URLType.ClassicURL;
		}

		public static string FormatSecondsToValue()
		{
			return string.Empty;
		}

		public static string FormattedTimerFromSeconds(float seconds, TimeSpanFormat format, bool removeZeroes)
		{
			if (seconds == 0f)
			{
				return string.Empty;
			}
			TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
			string text = string.Empty;
			switch (format)
			{
			case TimeSpanFormat.hhmmss:
				// The escaped colons are literal separators, giving "01:02:03". With NONE the
				// format stays empty, so the result is an empty string.
				text = "{0:00\\:}{1:00\\:}{2:00}";
				break;
			}
			return FormattedTimerFromSeconds(seconds, text, removeZeroes);
		}

		public static string FormattedTimerFromSeconds(float seconds, string format, bool removeZeroes)
		{
			if (seconds == 0f)
			{
				return string.Empty;
			}
			TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
			// From one day up, Hours would wrap, so truncated TotalHours is used: 93784 s gives
			// 26:03:04 rather than 02:03:04.
			int hours = (timeSpan.Days > 0) ? ((int)timeSpan.TotalHours) : timeSpan.Hours;
			string text = string.Format(format, hours, timeSpan.Minutes, timeSpan.Seconds);
			if (removeZeroes)
			{
				// Removes every "00:" group, so "00:05:30" becomes "05:30".
				text = text.Replace("00:", string.Empty);
			}
			return text;
		}

		public static string FormattedOfferedBalance(int balance, int cap)
		{
			// Unity rich-text size tags show the balance large, the slash small and the cap at a
			// middle size.
			return "<size=90>" + balance.ToString() + "</size><size=53>/</size><size=60>" + cap.ToString() + "</size>";
		}
	}
}
