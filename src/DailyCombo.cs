/*
 * Holds the daily combo reward setup as a list of sets and moves it to and from XML under
 * Assets/Resources/City Builder/XML through XMLManager. Each set pairs a list of day rewards with
 * a pool of weighted random gifts. The derived reward and gift classes are listed with XmlInclude
 * so the serializer can write and read them through base-typed fields. ImportSets replaces Sets
 * with what is read, and ExportSets writes the current Sets back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class DailyCombo : MonoBehaviour {

	public List<Set> Sets = new List<Set>();

	public void ImportSets() {
		string path = Path.Combine("Assets", "Resources");
		path = Path.Combine(path, "City Builder");
		path = Path.Combine(path, "XML");
		path = Path.Combine(path, "DailyCombo");
		// The path passed here already ends in the DailyCombo name, while ExportSets passes the
		// folder and the name as separate arguments.
		Sets = XMLManager.OpenXml<List<Set>>(path);
	}

	public void ExportSets() {
		string path = Path.Combine("Assets", "Resources");
		path = Path.Combine(path, "City Builder");
		path = Path.Combine(path, "XML");

		XMLManager.SaveXml<List<Set>>(path, "DailyCombo", Sets);
	}

	[Serializable]
	public class Combo {

		[XmlAttribute("NbMissDays")]
		public int nbMissDays;

		[XmlAttribute("ConsecutiveDays")]
		public int consecutiveDays;

		[XmlAttribute("Status")]
		public bool status;
	}

	[Serializable]
	public class DayReward {

		[Serializable]
		[XmlInclude(typeof(CurrencyReward))]
		[XmlInclude(typeof(RandomGiftReward))]
		public class Reward {
			[XmlAttribute("id")]
			public TypeOfReward id;
		}

		[Serializable]
		public class CurrencyReward : Reward {
			[XmlElement("Reward", typeof(XMLStructure.Currencies.LocalCurrency))]
			public XMLStructure.Currencies.LocalCurrency reward;
		}
			
		[Serializable]
		public class RandomHCReward : RandomGiftReward {
			[XmlElement("Reward", typeof(XMLStructure.Currencies.LocalCurrency))]
			public XMLStructure.Currencies.LocalCurrency reward;
		}

		[Serializable]
		public class RandomGiftReward : Reward {

		}
		[Serializable]
		public enum TypeOfReward {
			None = -1,
			Currency = 0,
			RandomGift = 1
		}

		[HideInInspector]
		public Reward reward;
	}

	[Serializable]
	public class lDayReward {
		public List<DayReward> rewards;
	}

	[Serializable]
	public class Set {

		public lDayReward Reward;

		public List<RandomGift> Gifts;

		/// <summary>
		/// Gifts must already hold a list, for example one filled by deserialization, or Add fails.
		/// </summary>
		public void AddRandomGift<T>(T gift) where T : RandomGift.Gift {
			RandomGift rg = new RandomGift();
			rg.gift = gift;
			Gifts.Add(rg);
		}

		/// <summary>
		/// One of the gifts: their percents share one draw, as on the server.
		/// </summary>
		public RandomGift.Gift DrawGift() {
			// Walks the gifts, subtracting each percent until the remainder falls inside one. With
			// percents 0.2, 0.5, 0.3 and a draw of 0.6: 0.6 is at least 0.2, so it becomes 0.4 and
			// i is 1; 0.4 is below 0.5, so the second gift wins. The last gift takes any
			// remainder, and an empty Gifts list throws.
			float draw = UnityEngine.Random.Range(0f, 1f);
			int i = 0;
			while (i < Gifts.Count - 1 && draw >= Gifts[i].gift.percent)
				draw -= Gifts[i++].gift.percent;
			return Gifts[i].gift;
		}

		/// <summary>
		/// Reward and its rewards list must both exist before this is called.
		/// </summary>
		public void AddDayReward<T>(T rew) where T : DayReward.Reward {
			DayReward dr = new DayReward();
			dr.reward = rew;
			Reward.rewards.Add(dr);
		}
	}

	[Serializable]
	public class RandomGift {

		public Gift gift;

		[Serializable]
		[XmlInclude(typeof(RandomItem))]
		[XmlInclude(typeof(RandomCurrency))]
		public class Gift {
			public TypeOfRandomGift id;
			public float percent;
		}

		[Serializable]
		public class RandomCurrency : Gift {
			public XMLStructure.Currencies.LocalCurrency Currency;
		}
		[Serializable]
		public class RandomItem : Gift {
			public string item_Id;
			public int quantity;
		}

		[Serializable]
		public enum TypeOfRandomGift {
			None = -1,
			Currency = 0,
			Item = 1
		}
	}
}
