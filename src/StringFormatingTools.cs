/*
 * Static helpers that turn seconds, multipliers, hero effects and text into display strings, with
 * unit labels from Localization. The counter's unit labels are cached in static fields the first
 * time they are needed.
 */
using System;
using UnityEngine;

public class StringFormatingTools
{
		/// <summary>
		/// labelMin and labelSec are filled together with labelHour, and all three are reloaded
		/// only while labelHour is empty.
		/// </summary>
		private static string labelDays;
		private static string labelHour;
		private static string labelMin;
		private static string labelSec;
		private const Int32 secondsPerDay = 86400;
		private const Int32 secondsPerHour = 3600;
		private const Int32 secondsPerMin = 60;

		/// <summary>
		/// Splits seconds into days, hours, minutes and seconds, writes each nonzero part as two
		/// digits plus its label, and returns an empty string for 0. Example: 90061 gives 01 of
		/// each unit.
		/// </summary>
		public static string FormatTimeToText (Int32 timeInSeconds)
		{
				String timeResult = String.Empty;

				Int32 day 		= timeInSeconds / secondsPerDay;
				Int32 hour 		= (timeInSeconds % secondsPerDay) / secondsPerHour;
				Int32 min 		= ((timeInSeconds % secondsPerDay) % secondsPerHour) / secondsPerMin;
				Int32 sec 		= ((timeInSeconds % secondsPerDay) % secondsPerHour) % secondsPerMin;

				if (day > 0) {
						timeResult +=  string.Format ("{0:00}{1}", day, Localization.Instance.GetLabel ("shop_day"));
				}
				if (hour > 0) {
						timeResult +=  string.Format ("{0:00}{1}", hour, Localization.Instance.GetLabel ("shop_hour"));
				}

				if (min > 0) {
						timeResult +=  string.Format ("{0:00}{1}", min, Localization.Instance.GetLabel ("shop_min"));
				}
				if (sec > 0) {
						timeResult += string.Format ("{0:00}{1}", sec, Localization.Instance.GetLabel ("shop_sec"));
				}

				return timeResult;
		}

		public static string FormatTimeToCounter (Int32 timeInSeconds)
		{
				String timeResult = String.Empty;
				Int32 day = timeInSeconds / secondsPerDay;

				// At two days or more only the day count and plural label are shown.
				if (day >= 2) {
						if (string.IsNullOrEmpty (labelDays)) {
								labelDays = Localization.Instance.GetLabel ("shop_days");
						}
						timeResult += day + " " + labelDays;
				} else {
						// Total hours, not hours within the day. Example: 93784 gives 26 hours, 03
						// min and 04 s, with hours printed without a leading zero.
						Int32 hour 	 = (timeInSeconds) / secondsPerHour;
						Int32 min 	 = ((timeInSeconds % secondsPerDay) % secondsPerHour) / secondsPerMin;
						Int32 sec 	 = ((timeInSeconds % secondsPerDay) % secondsPerHour) % secondsPerMin;
						if (string.IsNullOrEmpty (labelHour)) {
								labelHour = Localization.Instance.GetLabel ("shop_hour");
								labelMin = Localization.Instance.GetLabel ("shop_min");
								labelSec = Localization.Instance.GetLabel ("shop_sec");
						}
						timeResult +=  string.Format ("{0:0}{1}", hour, labelHour);
						timeResult +=  string.Format ("{0:00}{1}", min, labelMin);
						timeResult += string.Format ("{0:00}{1}", sec, labelSec);
				}

				return timeResult;
		}

		public static string FormatFloatToDifferentialPercentage (float pFloat)
		{
				string percentage = string.Empty;
				// Treats 1 as the baseline. Example: 1.25 gives "+25%", 0.9 gives "-10%", and 1
				// gives "0%" with no sign.
				int percentageInInt = Mathf.RoundToInt ((pFloat - 1f) * 100f);
				if (percentageInInt > 0) {
						percentage = percentage + "+";
				}
				percentage = percentage + percentageInInt + "%";
				return percentage;
		}

		public static string GetDescriptionFromAccessoryEffect (XMLStructure.HeroEffects effect)
		{
				String labelDescription = null;

				// The label key is "effect_" plus the lowercased type name. TaskGain and TaskTime
				// also append a skill label.
				labelDescription = Localization.Instance.GetLabel ("effect_" + effect.Type.ToString ().ToLower ());

				if (effect.Type == XMLStructure.HeroEffects.EffectType.TaskGain || effect.Type == XMLStructure.HeroEffects.EffectType.TaskTime) {
						labelDescription += Localization.Instance.GetLabel ("hero_skill_" + effect.SkillEffect.ToLower ());
				}
				return labelDescription;
		}


		/// <summary>
		/// ROT13 on ASCII letters: each letter shifts 13 within its case, so 'a' becomes 'n' and
		/// 'z' becomes 'm', and applying it twice restores the input. Other characters are
		/// unchanged.
		/// </summary>
		public static string ConvertToRot13 (string pInputString)
		{
				char[] pInputStringInCharArray = pInputString.ToCharArray ();
				for (int i = 0; i < pInputStringInCharArray.Length; i++) {
						int charAtPositionI = pInputStringInCharArray [i];
						if (charAtPositionI >= 97 && charAtPositionI <= 122) {
								if (charAtPositionI > 109) {
										charAtPositionI -= 13;
								} else {
										charAtPositionI += 13;
								}
						} else if (charAtPositionI >= 65 && charAtPositionI <= 90) {
								if (charAtPositionI > 77) {
										charAtPositionI -= 13;
								} else {
										charAtPositionI += 13;
								}
						}
						pInputStringInCharArray [i] = (char)charAtPositionI;
				}
				return new string (pInputStringInCharArray);
		}
}
