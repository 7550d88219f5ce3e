/*
 * Defines the classes that XmlSerializer reads from XML and writes back to XML for the game's
 * modes. They cover runner and mini golf layouts, player profiles and saves, shop catalogs, city
 * builder buildings, tasks, missions, heroes, tutorials and tuning tables. Mapping attributes send
 * each member to an XML attribute, child element or text node, so the XML names are what files
 * must match, not the C# names. Almost every type is a passive container. The behaviour is limited
 * to lazy DateTime restoration from a binary copy, a field-by-field copy of task settings, a pass
 * linking accessories back to their sets, and a few ToString helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Serves only as an enclosing scope. It declares no fields of its own, so serializing it directly
/// would give an empty element, and each nested class acts as the root of its own file.
/// </summary>
public class XMLStructure
{
    #region DataForRunner
	/// <summary>
	/// Root of a runner level file. Levels carries XmlElement, so its items appear as repeated
	/// &lt;levels&gt; elements directly under the root with no wrapping element. Lists without a
	/// mapping attribute, such as ListOfSection, instead get a wrapper element named after the
	/// field, holding one child per item named after its type.
	/// </summary>
	[Serializable]
	public class Runner
	{
        [XmlElement("levels")]
        public List<level> Levels = new List<level>();

		/// <summary>
		/// Id, Level and Index are kept as raw strings, so any numeric meaning is left to the
		/// reader. Only EndPosition, read from the endX attribute, is parsed as a number here.
		/// </summary>
		[Serializable]
		public class level
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("level")]
			public string Level { get; set; }

  			[XmlAttribute("index")]
  			public string Index { get; set; }

            [XmlAttribute("endX")]
            public float EndPosition { get; set; }

            /// <summary>
            /// Written as &lt;ListOfSection&gt; wrapping &lt;Section&gt; children, and Rewards as
            /// &lt;Rewards&gt; wrapping &lt;reward&gt; children.
            /// </summary>
            public List<Section> ListOfSection = new List<Section>();
            public List<reward> Rewards = new List<reward>();
		}

		/// <summary>
		/// A slice of a level placed at PosX, with one list per kind of content. A non-empty list
		/// writes a wrapper element named after its field with one child per item, so adding a
		/// content kind means adding a list field here.
		/// </summary>
		[Serializable]
		public class Section
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			public List<block> ListOfBlock = new List<block>();
			public List<enemy> ListOfEnemys = new List<enemy>();
			public List<coin> ListOfCoins = new List<coin>();
			public List<life> ListOfLife = new List<life>();
			public List<moveEnemy> ListOfMoveEnemy = new List<moveEnemy>();
			public List<moveCoin> ListOfMoveCoin = new List<moveCoin>();
			public List<buttonCoin> ListOfButtonCoin = new List<buttonCoin>();
			public List<buttonMoveEnemy> ListOfButtonMoveEnemy = new List<buttonMoveEnemy>();
			public List<buttonSuperEnemy> ListOfButtonSuperEnemy = new List<buttonSuperEnemy>();
			public List<props> ListOfProps = new List<props>();
			public List<Tuto> ListOfTuto = new List<Tuto>();
			public List<border> ListOfBorder = new List<border>();
			public List<pique> ListOfPique = new List<pique>();
			public List<superCoin> ListOfSuperCoin = new List<superCoin>();
			public List<target> ListOfTarget = new List<target>();
		}

        [Serializable]
        public class target
        {
            [XmlAttribute("id")]
            public string Id { get; set; }

            [XmlAttribute("posX")]
            public float PosX { get; set; }

            [XmlAttribute("posY")]
            public float PosY { get; set; }

            [XmlAttribute("Prefab")]
            public string Prefab { get; set; }
        }

		/// <summary>
		/// ScaleX is a float attribute. This type, props, Tuto and target spell their prefab
		/// attribute "Prefab", while the other runner types use "prefab". XML attribute names are
		/// case-sensitive, so each file must use the spelling of its own type.
		/// </summary>
		[Serializable]
		public class border
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("scaleX")]
			public float ScaleX { get; set; }

			[XmlAttribute("Prefab")]
			public string Prefab { get; set; }
		}

		[Serializable]
		public class props
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("Prefab")]
			public string Prefab { get; set; }
		}

		[Serializable]
		public class Tuto
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("Prefab")]
			public string Prefab { get; set; }
		}

		/// <summary>
		/// Uses public fields rather than properties. XmlSerializer maps both the same way, so
		/// minCoin and value are still read from attributes.
		/// </summary>
		[Serializable]
		public class reward
		{
			[XmlAttribute("minCoin")]
			public int minCoin;

			[XmlAttribute("value")]
			public int value;
		}

		/// <summary>
		/// The attribute names are "ScaleX" and "ColliderX" with capitals but "prefab" in lower
		/// case. The two widths are independent values, and nothing here keeps them consistent.
		/// </summary>
		[Serializable]
		public class block
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("posY")]
			public float PosY { get; set; }

			[XmlAttribute("ScaleX")]
			public float ScaleX { get; set; }

			[XmlAttribute("ColliderX")]
			public float ColliderX { get; set; }

			[XmlAttribute("prefab")]
			public string Prefab { get; set; }
		}

		[Serializable]
		public class coin
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("posY")]
			public float PosY { get; set; }

			[XmlAttribute("prefab")]
			public string Prefab { get; set; }
		}

		[Serializable]
		public class life
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("prefab")]
			public string Prefab { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("posY")]
			public float PosY { get; set; }
		}

		/// <summary>
		/// typeOfEnemy and currentTransformation are parsed as XML booleans, so only true, false, 1
		/// or 0 load. jetonValue is an int here, so text such as "1.5" fails to parse for this
		/// type.
		/// </summary>
		[Serializable]
		public class enemy
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("prefab")]
			public string Prefab { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("posY")]
			public float PosY { get; set; }

  			[XmlAttribute("typeOfEnemy")]
  			public bool typeOfEnemy { get; set; }

  			[XmlAttribute("currentTransformation")]
  			public bool currentTransformation { get; set; }

  			[XmlAttribute("jetonValue")]
  			public int jetonValue { get; set; }
		}

		/// <summary>
		/// Enemy entry with its own waypoint list plus speed and timeStayWp. jetonValue is a float
		/// in this type but an int in enemy, so the same attribute text can load here and fail
		/// there.
		/// </summary>
		[Serializable]
		public class moveEnemy
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("prefab")]
			public string Prefab { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("posY")]
			public float PosY { get; set; }

			[XmlAttribute("timeStayWp")]
			public float timeStayWp { get; set; }

  			[XmlAttribute("typeOfEnemy")]
  			public bool typeOfEnemy { get; set; }

  			[XmlAttribute("currentTransformation")]
  			public bool currentTransformation { get; set; }

  			[XmlAttribute("speed")]
  			public float speed { get; set; }

  			[XmlAttribute("jetonValue")]
  			public float jetonValue { get; set; }

			public List<waypoint> ListOfWaypoint = new List<waypoint>();
		}

		/// <summary>
		/// Inherits Id, PosX, PosY and Prefab together with their attribute names from coin. A
		/// moveCoin element therefore carries those four attributes plus timeStayWp and speed, with
		/// its waypoints in a &lt;ListOfWaypoint&gt; child.
		/// </summary>
		[Serializable]
		public class moveCoin : coin
		{
			[XmlAttribute("timeStayWp")]
			public float timeStayWp { get; set; }

			[XmlAttribute("speed")]
			public float speed { get; set; }

			public List<waypoint> ListOfWaypoint = new List<waypoint>();
		}

		[Serializable]
		public class waypoint
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("posY")]
			public float PosY { get; set; }

			[XmlAttribute("prefab")]
			public string Prefab { get; set; }
		}

		[Serializable]
		public class pique
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("prefab")]
			public string Prefab { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("posY")]
			public float PosY { get; set; }
		}

		/// <summary>
		/// Holds its own nested list of coin entries next to its position. Value is its only
		/// integer attribute.
		/// </summary>
		[Serializable]
		public class superCoin
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("prefab")]
			public string Prefab { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("posY")]
			public float PosY { get; set; }

			[XmlAttribute("value")]
			public int Value { get; set; }

			public List<coin> ListOfCoins = new List<coin>();
		}

		/// <summary>
		/// Shared by the three button-driven entries below. State must be written as an XML
		/// boolean, while effect is kept as free text.
		/// </summary>
		[Serializable]
		public class button
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("prefab")]
			public string Prefab { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("posY")]
			public float PosY { get; set; }

			[XmlAttribute("state")]
			public bool State { get; set; }

			[XmlAttribute("effect")]
			public string effect { get; set; }
		}

		/// <summary>
		/// Pairs a button with a superCoin, each as a single child element. When &lt;button&gt; or
		/// &lt;superCoin&gt; is absent, the property stays null.
		/// </summary>
		[Serializable]
		public class buttonCoin
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("prefab")]
			public string Prefab { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("posY")]
			public float PosY { get; set; }

			[XmlElement("button")]
			public button Button { get; set; }

			[XmlElement("superCoin")]
			public superCoin SuperCoin { get; set; }
		}

		/// <summary>
		/// Its moving enemy child is spelled "MoveEnemy" with a capital letter, unlike the
		/// lower-case child element names of the sibling types.
		/// </summary>
		[Serializable]
		public class buttonMoveEnemy
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("prefab")]
			public string Prefab { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("posY")]
			public float PosY { get; set; }

			[XmlElement("button")]
			public button Button { get; set; }

			[XmlElement("MoveEnemy")]
			public moveEnemy MoveEnemy { get; set; }
		}

		/// <summary>
		/// Reuses the plain enemy type under the element name superEnemy, so it carries the same
		/// attributes as an ordinary enemy.
		/// </summary>
		[Serializable]
		public class buttonSuperEnemy
		{
			[XmlAttribute("id")]
			public string Id { get; set; }

			[XmlAttribute("prefab")]
			public string Prefab { get; set; }

			[XmlAttribute("posX")]
			public float PosX { get; set; }

			[XmlAttribute("posY")]
			public float PosY { get; set; }

			[XmlElement("button")]
			public button Button { get; set; }

			[XmlElement("superEnemy")]
			public enemy SuperEnemy { get; set; }
		}
    }
    #endregion

    #region DataForMiniGolf
    /// <summary>
    /// Root of a mini golf course file. Tracks is flattened into repeated &lt;track&gt; elements
    /// directly under the root.
    /// </summary>
    [Serializable]
    public class MiniGolf
    {
        [XmlElement("track")]
        public List<track> Tracks = new List<track>();

        /// <summary>
        /// One track. EndPoint and target positions are three-dimensional, while modules and props
        /// are placed on X and Z only. CameraInitPos is a Unity Vector3, which XmlSerializer writes
        /// as a &lt;camera&gt; element holding &lt;x&gt;, &lt;y&gt; and &lt;z&gt; children taken
        /// from its public fields.
        /// </summary>
        [Serializable]
        public class track
        {
            [XmlElement("endPoint")]
            public endPoint EndPoint { get; set; }

            [XmlElement("rewards")]
            public reward Rewards { get; set; }

            [XmlAttribute("edgeCollider")]
            public string edgeCollider { get; set; }

            [XmlAttribute("floorCollider")]
            public string floorCollider { get; set; }

            [XmlAttribute("magnetOffset")]
            public float magnetOffset { get; set; }

            [XmlAttribute("id")]
            public string Id { get; set; }

            [XmlAttribute("course")]
            public string Course { get; set; }

            [XmlAttribute("index")]
            public string Index { get; set; }

            [XmlElement("camera")]
            public Vector3 CameraInitPos { get; set; }

            public List<module> ListOfModule = new List<module>();
            public List<props> ListOfProps = new List<props>();
            public List<target> ListOfTarget = new List<target>();
        }

        /// <summary>
        /// minShot is an attribute, but value has no mapping attribute. It becomes a &lt;value&gt;
        /// element wrapping one &lt;int&gt; child per entry, so
        /// &lt;value&gt;&lt;int&gt;3&lt;/int&gt;&lt;int&gt;5&lt;/int&gt;&lt;/value&gt; loads as [3,
        /// 5]. value has no initializer, so it stays null when the element is missing.
        /// </summary>
        [Serializable]
        public class reward
        {
            [XmlAttribute("minShot")]
            public int minShot;
            public List<int> value;
        }

        [Serializable]
        public class obj
        {
            [XmlAttribute("id")]
            public string Id { get; set; }

            [XmlAttribute("texture")]
            public string Texture { get; set; }
        }

        /// <summary>
        /// Modules nest: ListOfModule holds child modules of this same type, so the tree can be any
        /// depth and code walking it has to recurse. Placement is on X and Z with a rotation about
        /// Y, and the mirror values are floats rather than flags.
        /// </summary>
        [Serializable]
        public class module
        {
            [XmlAttribute("id")]
            public string Id { get; set; }

            [XmlAttribute("posX")]
            public float PosX { get; set; }

            [XmlAttribute("posZ")]
            public float PosZ { get; set; }

            [XmlAttribute("mirrorX")]
            public float MirrorX { get; set; }

            [XmlAttribute("mirrorZ")]
            public float MirrorZ { get; set; }

            [XmlAttribute("angleY")]
            public float EulerAngleY { get; set; }

            public List<obj> ListOfObject = new List<obj>();
            public List<module> ListOfModule = new List<module>();
        }
        /// <summary>
        /// A separate type from Runner.props despite the same name, because each is nested in a
        /// different class. This one has X/Z placement and X/Z scale and no prefab.
        /// </summary>
        [Serializable]
        public class props
        {
            [XmlAttribute("id")]
            public string Id { get; set; }

            [XmlAttribute("posX")]
            public float PosX { get; set; }

            [XmlAttribute("posZ")]
            public float PosZ { get; set; }

            [XmlAttribute("scaleX")]
            public float ScaleX { get; set; }

            [XmlAttribute("scaleZ")]
            public float ScaleZ { get; set; }
        }

        [Serializable]
        public class target
        {
            [XmlAttribute("id")]
            public string Id { get; set; }

            [XmlAttribute("posX")]
            public float PosX { get; set; }

            [XmlAttribute("posY")]
            public float PosY { get; set; }

            [XmlAttribute("posZ")]
            public float PosZ { get; set; }
        }

        [Serializable]
        public class endPoint
        {
            [XmlAttribute("posX")]
            public float PosX { get; set; }

            [XmlAttribute("posY")]
            public float PosY { get; set; }

            [XmlAttribute("posZ")]
            public float PosZ { get; set; }
        }
    }
    #endregion

    #region DataForSaving
    /// <summary>
    /// Runner save data. Each date in these save types is kept twice: as a DateTime written into
    /// the XML, and as the long produced by DateTime.ToBinary. A property keeps the two in step.
    /// </summary>
    [Serializable]
    public class RunnerProfile
	{
		[XmlAttribute("CurrentStepAdsRunner")]
		public int CurrentStepAdsRunner;
		/// <summary>
		/// Written as the AdsTimestamp attribute. adsTimestampBinary has no mapping attribute, so
		/// it is written as its own child element next to it.
		/// </summary>
		[XmlAttribute("AdsTimestamp")]
		public System.DateTime adsTimestamp;
		public long adsTimestampBinary;

		public List<TrackRecord> RunnerRecord = new List<TrackRecord>();

		/// <summary>
		/// XmlIgnore keeps this property out of the XML. It exists only to read and write the field
		/// pair above together.
		/// </summary>
		[XmlIgnore]
		public System.DateTime AdsTimestamp
		{
			get
			{
				// default(DateTime) is DateTime.MinValue, which the field holds when the attribute
				// was absent. In that case the value is rebuilt from the binary copy and cached in
				// the field. If both copies are empty, FromBinary(0) returns MinValue again, and
				// the rebuild repeats on every read.
				if (adsTimestamp == default(System.DateTime))
				{
					adsTimestamp = System.DateTime.FromBinary(adsTimestampBinary);
				}
				return adsTimestamp;
			}
			set
			{
				// Setting the property is the only path here that updates both copies. Assigning
				// adsTimestamp directly leaves adsTimestampBinary stale, and the getter will not
				// notice because the field is no longer default.
				adsTimestamp = value;
				adsTimestampBinary = value.ToBinary();
			}
		} 

		/// <summary>
		/// Initialized, so a new profile always has a DailyStatus even before any XML is read into
		/// it.
		/// </summary>
		public DailyStatus RunnerDailyStatus = new DailyStatus();

		#region Runner

		[Serializable]
		public class Reward
		{
			[XmlAttribute("validate")]
			public bool validate;
		}

        /// <summary>
        /// BestScore is stored under the attribute name bestNbShots, the same name the mini golf
        /// record uses. Rewards has no initializer and is null until it is loaded or assigned.
        /// </summary>
        [Serializable]
        public class TrackRecord
        {
            [XmlAttribute("course")]
            public string Course;

            [XmlAttribute("index")]
            public string Index;

			[XmlAttribute("bestNbShots")]
			public int BestScore;

            public List<Reward> Rewards;
        }

		/// <summary>
		/// lastDay, status and date are child elements rather than attributes. Date wraps date and
		/// dateBinary with the same restore-when-default rule as AdsTimestamp.
		/// </summary>
		[Serializable]
		public class DailyStatus
		{
			[XmlElement("LastDaily", typeof(int))]
			public int lastDay;

			[XmlElement("Status", typeof(bool))]
			public bool status;

			[XmlElement("Date", typeof(DateTime))]
			public DateTime date;
			public Int64 dateBinary;

			[XmlIgnore]
			public DateTime Date
			{
				get
				{
					// Rebuilds the date from dateBinary only when date holds MinValue, then caches
					// it, exactly as in the profile's AdsTimestamp.
					if (date == default(DateTime))
					{
						date = DateTime.FromBinary(dateBinary);
					}
					return date;
				}
				set
				{
					date = value;
					dateBinary = value.ToBinary();
				}
			}
		}
		#endregion
	}
	/// <summary>
	/// Tutorial data for runner levels. Each Level lists its Step entries, and each step is bounded
	/// by positionStart and positionEnd and tagged with a Position and an ExitCondition.
	/// </summary>
	[Serializable]
	public class RunnerTutoData
	{
		public List<Level> levels;

		[Serializable]
		public class Level
		{
			[XmlElement("Level", typeof(int))]
			public int level;

			public List<Step> stepsTuto;

			[XmlElement("InfoBot", typeof(bool))]
			public bool infoBot;

			[XmlAttribute("LabelInfo")]
			public string LabelInfo;
		}

		/// <summary>
		/// position and exitCondition are attributes holding enum member names. Renaming a member
		/// of Position or ExitCondition therefore makes existing files fail to load, because
		/// XmlSerializer rejects unknown enum text. displayed and ok are hidden from the Unity
		/// inspector but are still serialized.
		/// </summary>
		[Serializable]
		public class Step
		{
			[XmlAttribute("position")]
			public Position position;

			[XmlAttribute("exitCondition")]
			public ExitCondition exitCondition;

			[XmlElement("positionStart", typeof(float))]
			public float positionStart;

			[XmlElement("positionEnd", typeof(float))]
			public float positionEnd;

			[XmlElement("displayed", typeof(bool)), HideInInspector]
			public bool displayed;

			[XmlElement("ok", typeof(bool)), HideInInspector]
			public bool ok;

			/// <summary>
			/// Keeps its starting value of 1 when the element is absent, because XmlSerializer
			/// assigns only the members it finds.
			/// </summary>
			[XmlElement("IDTutoBtn", typeof(int))]
			public int IDTutoBtn = 1;
		}	

		[Serializable]
		public enum Position
		{
			Jump,
			LoadJump,
			Dash,
			LoadDash
		}

		[Serializable]
		public enum ExitCondition
		{
			jump,
			plane,
			superJump,
			finishChargeJump,
			dash,
			superDash,
			finishChargeDash,
			uppercut,
			dashDown
		}
	}

	/// <summary>
	/// Mini golf save data, with the same ads timestamp pair as RunnerProfile plus references to
	/// types declared elsewhere.
	/// </summary>
	[Serializable]
    public class MiniGolfProfile
    {
		/// <summary>
		/// Has no initializer, and the constructor below sets nothing, so MiniGolfRecord and
		/// MiniGolfDailyStatus stay null until XML or code fills them.
		/// </summary>
		public List<TrackRecord> MiniGolfRecord;

		[XmlAttribute("CurrentStepAdsGolf")]
		public int CurrentStepAdsGolf;
		[XmlAttribute("AdsTimestamp")]
		public System.DateTime adsTimestamp;
		public long adsTimestampBinary;

		[XmlIgnore]
		public System.DateTime AdsTimestamp
		{
			get
			{
				if (adsTimestamp == default(System.DateTime))
				{
					adsTimestamp = System.DateTime.FromBinary(adsTimestampBinary);
				}
				return adsTimestamp;
			}
			set
			{
				adsTimestamp = value;
				adsTimestampBinary = value.ToBinary();
			}
		} 

		public DailyStatus MiniGolfDailyStatus;
		/// <summary>
		/// CityBuilderMission.Settings is declared further down in this file, so its attribute
		/// mapping also applies when it is nested inside this profile.
		/// </summary>
		public MiniGolfTutorialManager.TutorialStep MiniGolfTutorialStep;
		public CityBuilderMission.Settings dailyCityMission;

		#region Minigolf

		/// <summary>
		/// Supplies the public parameterless constructor that XmlSerializer needs to create the
		/// profile. It assigns nothing.
		/// </summary>
		public MiniGolfProfile()
		{
		}

		[Serializable]
		public class Reward
		{
			[XmlAttribute("validate")]
			public bool validate;
		}

		[Serializable]
        public class TrackRecord
        {
            [XmlAttribute("course")]
            public string Course;

            [XmlAttribute("index")]
            public string Index;

			[XmlAttribute("bestNbShots")]
			public int BestNbShots;

			public List<Reward> Rewards;
		}

		/// <summary>
		/// Here date is itself a property, mapped to the Date element, and the XmlIgnore property
		/// Date wraps it; the two names differ only in case. Besides the day counter and status, it
		/// keeps a petanque target and three completion flags.
		/// </summary>
		[Serializable]
		public class DailyStatus
		{
			[XmlElement("Date")]
			public DateTime date { get; set; }

			[XmlElement("LastDaily", typeof(int))]
			public int lastDay;

			[XmlElement("Status", typeof(bool))]
			public bool status;

			[XmlElement("PetanqueTarget", typeof(int))]
			public int petanqueTarget;

			/// <summary>
			/// The element name is PetanqueDone while the field is petanqueSuccess. Files use the
			/// element name.
			/// </summary>
			[XmlElement("PetanqueDone", typeof(bool))]
			public bool petanqueSuccess;

			[XmlElement("DailyCityDone", typeof(bool))]
            public bool dailyCityMissionDone;

			[XmlElement("DailyCollected", typeof(bool))]
			public bool rewardCollected;

			/// <summary>
			/// A field with no mapping attribute, so it is written as a &lt;dateBinary&gt; element
			/// that backs the date when Date is read.
			/// </summary>
			public Int64 dateBinary;

			[XmlIgnore]
			public DateTime Date
			{
				get
				{
					if (date == default(DateTime))
					{
						date = DateTime.FromBinary(dateBinary);
					}
					return date;
				}
				set
				{
					date = value;
					dateBinary = value.ToBinary();
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Petanque save data: owned items, tutorial step, wins against each computer opponent, and the
	/// ads pair.
	/// </summary>
	[Serializable]
    public class PetanqueProfile
    {
		public lItem Items;
		public PetanqueTutorialManager.TutorialStep PetanqueTutorialStep;
		public lIAWin PetanqueIA;

		/// <summary>
		/// Despite the field name, the attribute is CurrentStepAdsRunner, so petanque saves store
		/// this counter under that name. Changing the attribute name would make existing saves load
		/// 0, because XmlSerializer skips attributes it does not know.
		/// </summary>
		[XmlAttribute("CurrentStepAdsRunner")]
		public int CurrentStepAdsPetanque;
		[XmlAttribute("AdsTimestamp")]
		public System.DateTime adsTimestamp;
		public long adsTimestampBinary;

		[XmlIgnore]
		public System.DateTime AdsTimestamp
		{
			get
			{
				if (adsTimestamp == default(System.DateTime))
				{
					adsTimestamp = System.DateTime.FromBinary(adsTimestampBinary);
				}
				return adsTimestamp;
			}
			set
			{
				adsTimestamp = value;
				adsTimestampBinary = value.ToBinary();
			}
		} 

		/// <summary>
		/// Per-item record keyed by Id with a Purchased flag and a date pair. Date restores from
		/// dateBinary the same way AdsTimestamp does.
		/// </summary>
		[Serializable]
        public class PetanqueItem
        {
            [XmlAttribute("id")]
            public string Id;

            [XmlAttribute("purchased")]
            public bool Purchased;

            [XmlElement("date", typeof(DateTime))]
            public DateTime date;

            public Int64 dateBinary;

            [XmlIgnore]
            public DateTime Date
            {
                get
                {
                    if (date == default(DateTime))
                    {
                        date = DateTime.FromBinary(dateBinary);
                    }
                    return date;
                }
                set
                {
                    date = value;
                    dateBinary = value.ToBinary();
                }
            }
        }

        /// <summary>
        /// Wraps the item list, so the list sits one level down under &lt;Items&gt; and then
        /// &lt;pItem&gt;.
        /// </summary>
        [Serializable]
        public class lItem
        {
			public List<PetanqueItem> pItem;
        }

        /// <summary>
        /// iaIndex and nbWin are plain fields and serialize as child elements. Neither this class
        /// nor lIAWin carries [Serializable]; XmlSerializer does not need it, but Unity's own
        /// serializer skips custom classes without it.
        /// </summary>
        public class IAWin
        {
            public int iaIndex;
            public int nbWin;
        }

        public class lIAWin
        {
            public List<IAWin> l_IAWin;
        }
    }
    #endregion

    #region Runner Daily
    /// <summary>
    /// Daily quests for the runner, flattened into repeated &lt;dailyquest&gt; elements under the
    /// root.
    /// </summary>
    [Serializable]
    public class RunnerDailyQuest
    {
        [XmlElement("dailyquest")]
        public List<DailyQuest> ListOfDailyQuest = new List<DailyQuest>();

        /// <summary>
        /// Obj is read by enum member name. With none at -1, coin, level and target are 0, 1 and 2
        /// when cast to int. Value is a string, leaving its meaning to the quest type.
        /// </summary>
        [Serializable]
        public class DailyQuest
        {
			[XmlAttribute("day")]
			public int Day;

			[XmlAttribute("level")]
            public string Track; //Level in XML 

			[XmlAttribute("world")]
            public string Course; //World in XML 

			[XmlAttribute("obj")]
            public TypeOfDaily Obj;

			[XmlAttribute("value")]
            public string Value;

            [XmlAttribute("reward")]
            public int Reward;

            [Serializable]
            public enum TypeOfDaily
            {
                none = -1,
                coin,
                level,
                target,
            }
        }
    }
    #endregion

    #region MG Daily
    /// <summary>
    /// Same layout as the runner quests, but with the attributes course and track and a separate
    /// TypeOfDaily enum.
    /// </summary>
    [Serializable]
    public class MiniGolfDailyQuest
    {
        [XmlElement("dailyquest")]
        public List<DailyQuest> ListOfDailyQuest = new List<DailyQuest>();

        [Serializable]
        public class DailyQuest
        {
            [XmlAttribute("day")]
            public int Day;

            [XmlAttribute("course")]
            public string Course;

            [XmlAttribute("track")]
            public string Track;

            [XmlAttribute("obj")]
            public TypeOfDaily Obj;

            [XmlAttribute("value")]
            public string Value;

            [XmlAttribute("reward")]
            public int Reward;

            /// <summary>
            /// Separate from the runner enum: here target is 0, shot 1 and timer 2. The integers of
            /// the two enums do not line up.
            /// </summary>
            [Serializable]
            public enum TypeOfDaily
            {
                none = -1,
                target,
                shot,
                timer,
            }
        }
    }
    #endregion

    #region Petanque
    /// <summary>
    /// IASettings and ShotSettings have no mapping attributes, so each becomes a wrapper element
    /// whose children are named &lt;IATweak&gt; and &lt;ShotTweak&gt;.
    /// </summary>
    [Serializable]
    public class Petanque
    {
		public List<IATweak> IASettings;
		public List<ShotTweak> ShotSettings;

        /// <summary>
        /// Every member is a child element rather than an attribute. Reward is a LocalCurrency
        /// element that carries its id and value as attributes.
        /// </summary>
        [Serializable]
        public class IATweak
        {
            [XmlElement("name")]
            public string Name;

            [XmlElement("iaAccuracyMin")]
			public float IAAccuracyMin;

			[XmlElement("iaAccuracy")]
            public float IAAccuracy;

            [XmlElement("durationAnimAccuracy")]
            public float DurationAnimAccuracy;

			[XmlElement("ballID")]
			public int BallID;

			[XmlElement("thumbnail")]
			public string Thumbnail;

			[XmlElement("reward")]
			public Currencies.LocalCurrency Reward;
		}

		/// <summary>
		/// All tuning values are floats except DrawerOffset, which must be a whole number in the
		/// XML.
		/// </summary>
		[Serializable]
		public class ShotTweak
		{
			[XmlElement("text")]
			public string Text;

			[XmlElement("angle")]
			public float Angle;

			[XmlElement("powerOffset")]
			public float PowerOffset;

			[XmlElement("dragOffset")]
			public float DragOffset;

			[XmlElement("powerMin")]
			public float PowerMin;

			[XmlElement("offsetPowerScalePerUnit")]
			public float OffsetPowerScalePerUnit;

			[XmlElement("timePreview")]
			public float TimePreview;

			[XmlElement("drawerOffset")]
			public int DrawerOffset;

			[XmlElement("yAngleLimit")]
			public float YAngleLimit;
		}
  	}
    #endregion

    #region PowerUp
    /// <summary>
    /// Flattened list: each PowerUp is a &lt;PowerUpProfile&gt; element directly under the root,
    /// holding a &lt;PowerUp&gt; name element and an &lt;Available&gt; count element.
    /// </summary>
    [Serializable]
    public class PowerUpProfile
    {
        [XmlElement("PowerUpProfile")]
        public List<PowerUp> _PowerUpProfile = new List<PowerUp>();

        [Serializable]
        public class PowerUp
        {
            [XmlElement("PowerUp", typeof(string))]
            public string PowerUpName;

            [XmlElement("Available", typeof(int))]
            public int nbAvailable;
        }
    }
    #endregion

    #region Labels
    /// <summary>
    /// Name-to-text table. Each &lt;label&gt; element gives name from its attribute and text from
    /// its inner text through XmlText, so &lt;label name="ok"&gt;Yes&lt;/label&gt; loads name "ok"
    /// and text "Yes". listOfLabel has no initializer.
    /// </summary>
    [Serializable]
    public class Labels
    {
        [XmlElement("label")]
        public List<label> listOfLabel;

        [Serializable]
        public class label
        {
            [XmlAttribute(AttributeName = "name")]
            public string name;

            [XmlText(typeof(string))]
            public string text;
        }
    }
    #endregion

    #region Currencies
    [Serializable]
	public class Currencies
	{
		/// <summary>
		/// None is -1, so Soft through FreeTicket are 0 to 5. The XML stores member names, as in
		/// id="Hard".
		/// </summary>
		[Serializable]
		public enum TypeOfCurrency
		{
			None = -1,
			Soft,
			Hard,
			Energy,
			Smiley,
			RealMoney,
			FreeTicket,
		}

		[XmlAttribute("maxEnergy")]
		public int maxEnergy;
		public List<LocalCurrency> listOfCurrency = new List<LocalCurrency>();
	
		/// <summary>
		/// An amount paired with a currency type, reused across shops, rewards, costs, gains and
		/// gifts in this file.
		/// </summary>
		[Serializable]
		public class LocalCurrency
		{
			[XmlAttribute("id")]
			public TypeOfCurrency Id;
		
			[XmlAttribute("value")]
			public int Amount;

            public LocalCurrency(TypeOfCurrency pType, int pAmount)
            {
                Id = pType;
                Amount = pAmount;
            }

			/// <summary>
			/// Copies both fields through the main constructor. Both are value types, so the copy
			/// is independent of pOriginal. A null pOriginal throws when its fields are read.
			/// </summary>
			public LocalCurrency(LocalCurrency pOriginal): this(pOriginal.Id, pOriginal.Amount)
            {
            }

			/// <summary>
			/// XmlSerializer calls this constructor before reading attributes, so an element
			/// missing id or value loads as None and 0.
			/// </summary>
			public LocalCurrency()
			{
				Id = TypeOfCurrency.None;
				Amount = 0;
			}

			/// <summary>
			/// Produces text such as "Soft : 150" for a Soft amount of 150.
			/// </summary>
			public override string ToString()
			{
				return Id.ToString() + " : " + Amount;
			}
		}
	}
    #endregion

    #region Shop Items

    /// <summary>
    /// Catalog root with one section per game mode. Each section nests its own class named Item,
    /// and the XmlType names give them distinct XML type names so XmlSerializer does not reject
    /// them as clashing.
    /// </summary>
    [Serializable]
    public class ShopItems
    {
        [XmlElement("MiniGolf")]
        public MiniGolfShop MiniGolfShopItem;
        [XmlElement("Petanque")]
        public PetanqueShop PetanqueShopItem;
        [XmlElement("Runner")]
        public RunnerShop RunnerShopItem;
        [XmlElement("CityBuilder")]
        public CityBuilderShop CityBuilderShopItem;

        #region MiniGolf
        [Serializable]
        public class MiniGolfShop
        {
            [XmlElement("item")]
            public List<Item> Items = new List<Item>();

            [Serializable]
            [XmlType("MiniGolfShopItem")]
            public class Item
            {
                [XmlAttribute("id")]
                public string Id;

                [XmlAttribute("quantity")]
                public int Quantity;

                [XmlAttribute("type")]
                public TypeOfItem Type;

                /// <summary>
                /// Starts as a None/0 currency, so an item without a &lt;currency&gt; child still
                /// has a non-null Currency.
                /// </summary>
                [XmlElement("currency", typeof(Currencies.LocalCurrency))]
                public Currencies.LocalCurrency Currency = new Currencies.LocalCurrency();
            }
        }
        #endregion

        #region Runner
        [Serializable]
        public class RunnerShop
        {
            [XmlElement("item")]
            public List<Item> Items = new List<Item>();

            [Serializable]
            [XmlType("RunnerShopItem")]
            public class Item
            {
                [XmlAttribute("id")]
                public string Id;

                [XmlAttribute("quantity")]
                public int Quantity;

                [XmlAttribute("type")]
                public TypeOfItem Type;

                [XmlElement("currency", typeof(Currencies.LocalCurrency))]
                public Currencies.LocalCurrency Currency = new Currencies.LocalCurrency();
            }
        }
        #endregion

        #region Petanque
        [Serializable]
        public class PetanqueShop
        {
            [XmlElement("item")]
            public List<Item> Items = new List<Item>();

            [Serializable]
            [XmlType("PetanqueShopItem")]
            public class Item
            {
                [XmlAttribute("id")]
                public string Id;

                [XmlAttribute("type")]
                public TypeOfItem Type;

                [XmlElement("currency", typeof(Currencies.LocalCurrency))]
                public Currencies.LocalCurrency Currency = new Currencies.LocalCurrency();
            }
        }
        #endregion

        #region CityBuilder
        [Serializable]
        public class CityBuilderShop
        {
            [XmlElement("item")]
            public List<Item> Items = new List<Item>();

            /// <summary>
            /// City builder shop item. Categories, Banner and BonusItems start as null and Gambling
            /// has no initializer, so each is null when its element or attribute is absent and code
            /// must check for it. Categories is flattened into repeated &lt;category&gt; elements.
            /// </summary>
            [Serializable]
            [XmlType("CityBuilderShopItem")]
            public class Item
            {
                [XmlAttribute("id")]
                public string Id;

                [XmlAttribute("type")]
                public TypeOfItem Type;

                [XmlElement("category", typeof(Category))]
                public List<Category> Categories = null;

                [XmlAttribute("discountAmount")]
                public float DiscountAmount = 0f;

                [XmlAttribute("banner")]
                public string Banner = null;

                [XmlAttribute("alreadyShown")]
                public bool AlreadyShown;

                [XmlElement("additionnalItems", typeof(AdditionnalItems))]
                public AdditionnalItems BonusItems = null;

                [XmlElement("gambling", typeof(GamblingInfo))]
                public GamblingInfo Gambling;

                [XmlElement("currency", typeof(Currencies.LocalCurrency))]
                public Currencies.LocalCurrency Currency = new Currencies.LocalCurrency();

                [Serializable]
                public class Category
                {
                    [XmlAttribute("id")]
                    public string Id;

					[XmlAttribute("filter")]
					public string filter;
                }

                /// <summary>
                /// items has no mapping attribute, so it is written as &lt;items&gt; wrapping one
                /// &lt;string&gt; child per id.
                /// </summary>
                [Serializable]
                public class AdditionnalItems
                {
                    [XmlAttribute("alternativeThumbnail")]
                    public string AlternativeThumbnail;
                    public List<string> items = new List<string>();
                }

                [Serializable]
                public class GamblingInfo
				{
					[XmlAttribute("gambleable")]
					public bool gambleable;

					[XmlAttribute("rating")]
					public int rating;
				}
            }
        }
        #endregion

        /// <summary>
        /// Shared by all four shop item types. None is -1, so PowerUp is 0 and Pack is 4 when cast
        /// to int.
        /// </summary>
        [Serializable]
        public enum TypeOfItem
        {
            None = -1,
            PowerUp,
            Currency,
            PermanentlyUnlock,
            Unique,
            Pack
        }
    }
    #endregion

    #region CityBuilder

    #region CityBuilderLinkForShopInterface
    /// <summary>
    /// Shop layout for the city builder. ShopCategory is flattened into repeated
    /// &lt;ShopCategory&gt; elements, while SaleEventList keeps a wrapper element.
    /// </summary>
    [Serializable]
    public class CityBuilderShopInterface
    {
        [XmlElement("ShopCategory", typeof(CityBuilderCategory))]
        public List<CityBuilderCategory> ShopCategory;
        public List<SaleEvent> SaleEventList;

        /// <summary>
        /// eventStart and eventEnd are plain DateTime elements with no binary copy, so they depend
        /// only on the xs:dateTime text that XmlSerializer reads and writes.
        /// </summary>
        [Serializable]
        public class SaleEvent
        {
			[XmlAttribute("name")]
            public string name;

            [XmlAttribute("description")]
            public string description;

			[XmlElement("eventStart", typeof(DateTime))]
			public System.DateTime eventStart;

			[XmlElement("eventEnd", typeof(DateTime))]
			public System.DateTime eventEnd;
        }

        /// <summary>
        /// Name is written as the id attribute. ShowDuringEvent and PromoEvent are plain strings,
        /// and nothing in this type links them to a SaleEvent.
        /// </summary>
        [Serializable]
        public class CityBuilderCategory
        {
            [XmlAttribute("id")]
            public string Name;
            [XmlAttribute("banner")]
            public string Banner = null;
            [XmlAttribute("skin")]
            public int Skin;
            [XmlAttribute("showDuringEvent")]
            public string ShowDuringEvent;
			[XmlAttribute("promo")]
			public string PromoEvent = null;

            public List<Filter> filters;
            public List<Thumb> thumbs;
            /// <summary>
            /// Declared together, but each is serialized as its own element carrying id and label
            /// attributes.
            /// </summary>
            public OneShotBanner OutsideBanner, InsideBanner;

            #region secondary classes
            [Serializable]
            public class Filter
            {
                [XmlAttribute("id")]
                public string Name;
            }

			[Serializable]
            public class Thumb
            {
                [XmlAttribute("id")]
                public string Name;
            }

			[Serializable]
			public class OneShotBanner
			{
                [XmlAttribute("id")]
                public string ID;
				[XmlAttribute("label")]
				public string Label;
			}
            #endregion
        }
    }
    #endregion

    #region CityBuilderBuildingsSettings

    /// <summary>
    /// Unlike most types here it carries no [Serializable], which XmlSerializer does not need. The
    /// settings list is flattened into repeated &lt;Building&gt; elements.
    /// </summary>
    public class CityBuilderBuildingsSettings
    {
		[XmlElement("Building")]
		public List<Settings> BuildingsSettings;

		[Serializable]
		public class Settings
		{
			/// <summary>
			/// Values step by 1000 from Obstacles to House, with None at 0. The XML stores the
			/// member name, so the numbers matter only where the enum is cast to an int.
			/// </summary>
			public enum TypeOfBuilding
			{
				None = 0,
				Obstacles = 1000,
				Path = 2000,
				Deco = 3000,
				Relic = 4000,
				Special = 5000,
				MiniGame = 6000,
				Essential = 7000,
				Business = 8000,
				Leisure = 9000,
				House = 10000
			}

			[XmlAttribute("id")]
			public string Name;

			[XmlAttribute("Type")]
			public TypeOfBuilding CurrentType;

			[XmlAttribute("AllowMultipleCreation")]
			public bool AllowMultipleCreation;

			[XmlAttribute("ScaleX")]
			public int ScaleX;

			[XmlAttribute("ScaleZ")]
			public int ScaleZ;

			[XmlAttribute("AutoCollect")]
			public bool AutoCollect;

			[XmlAttribute("ValueInGrid")]
			public int Value;

			/// <summary>
			/// CurrentBuildingSetting is one EvolutionSettings written as &lt;CurrentStep&gt;.
			/// BuildingsEvolutionSettings keeps the full list in its own wrapper element.
			/// </summary>
			[XmlElement("CurrentStep", typeof(EvolutionSettings))]
			public EvolutionSettings CurrentBuildingSetting;

			public List<EvolutionSettings> BuildingsEvolutionSettings;

			[XmlAttribute("IdxheroInHeroSave")]
			public int IdxheroInHeroSave;

			[Serializable]
			public class EvolutionSettings
			{
				/// <summary>
				/// None is -1, so ToLvl1 through ToLvl5 are 0 to 4 when cast to int.
				/// </summary>
				public enum Step
				{
					None = -1,
					ToLvl1,
					ToLvl2,
					ToLvl3,
					ToLvl4,
					ToLvl5,
				}

				[XmlAttribute("Step")]
				public Step CurrentStep;

				[XmlAttribute("UnlockLvl")]
				public int UnlockLvl;

				[XmlAttribute("UnlockByMission")]
				public int UnlockByMission;
                
				[XmlAttribute("Time")]
				public int TimeToUp;

				[XmlAttribute("GainXP")]
				public int GainXP;

				[XmlAttribute("CycleDuration")]
				public int CycleDuration;

				/// <summary>
				/// CycleCost is a single currency element, while CycleGain is flattened into
				/// repeated &lt;CycleGain&gt; elements, so one cycle can yield several currencies.
				/// </summary>
				[XmlElement("CycleCost", typeof(Currencies.LocalCurrency))]
				public Currencies.LocalCurrency CycleCost;

				[XmlElement("CycleGain")]
				public List<Currencies.LocalCurrency> CycleGain;

				[XmlAttribute("Population")]
				public int Population;

				[XmlAttribute("PercentYield")]
				public float PercentYield;

				[XmlAttribute("CooldownTime")]
				public int CooldownTime;

				[XmlElement("Currency", typeof(Currencies.LocalCurrency))]
				public Currencies.LocalCurrency Currency;
			}
		}
    }

    #endregion

    #region CityBuilderInventory
    [Serializable]
    public class CityBuilderInventory
    {
        [XmlElement("Item", typeof(Item))]
        public List<Item> InventoryItem;

        [Serializable]
        public class Item
        {
            [XmlAttribute("id")]
            public string Name;
            [XmlAttribute("quantity")]
            public int Quantity;
            [XmlAttribute("lvl")]
            public int Lvl;
            [XmlAttribute("fromGhostData")]
            public bool FromGhostData;
            [XmlAttribute("fromGambling")]
            public bool FromGambling;
        }
    }
    #endregion

    #region CityBuilderBuildingInGrid

    /// <summary>
    /// Save data for placed buildings, grouped by plot: ListPlotBuilding holds PlotBuilding
    /// entries, and each lists its BuildingData.
    /// </summary>
    [Serializable]
    public class CityBuilderBuildingInGrid
    {
        public List<PlotBuilding> ListPlotBuilding;
        [Serializable]
        public class PlotBuilding
        {
            public List<BuildingData> ListBuilding;
            [Serializable]
            public class BuildingData
            {
                #region ClassList
                /// <summary>
                /// None is -1, and the other members carry explicit values 0 to 3.
                /// </summary>
                [Serializable]
                public enum CycleType
                {
                    None = -1,
                    Building = 0,
                    UsualCycle = 1,
                    CoolDown = 2,
                    Collect = 3,
                }

                /// <summary>
                /// date is stored in the Beginning attribute with a dateBinary backup element, and
                /// Date restores and writes both as in the profile types. gain is flattened into
                /// repeated &lt;Gain&gt; currency elements.
                /// </summary>
                [Serializable]
                public class CycleTime
                {
                    [XmlAttribute("Type")]
                    public CycleType type;
                    [XmlAttribute("Beginning")]
                    public System.DateTime date;
                    public long dateBinary;
                    [XmlAttribute("Data")]
                    public string data;
                    [XmlElement("Gain", typeof(Currencies.LocalCurrency))]
                    public List<Currencies.LocalCurrency> gain;

                    [XmlIgnore]
                    public System.DateTime Date
                    {
                        get
                        {
                            if (date == default(System.DateTime))
                            {
                                date = System.DateTime.FromBinary(dateBinary);
                            }
                            return date;
                        }
                        set
                        {
                            date = value;
                            dateBinary = value.ToBinary();
                        }
                    }
                }
                /// <summary>
                /// Both vectors are child elements whose x, y and z come from Vector3's public
                /// fields.
                /// </summary>
                [Serializable]
                public class DataTree
                {
                    [XmlAttribute("Id")]
                    public string ID;
                    [XmlElement("MyPath", typeof(Vector3))]
                    public Vector3 myPath;
                    [XmlElement("MyPos", typeof(Vector3))]
                    public Vector3 myPos;
                }
                #endregion 

                [XmlAttribute("Id")]
                public string ID;
                [XmlElement("Position", typeof(Vector3))]
                public Vector3 Position;
                [XmlAttribute("PlotID")]
                public PlotManager.Plot PlotID;
                /// <summary>
                /// Stored as a byte, so only 0 to 255 load. Attribute text outside that range fails
                /// to parse.
                /// </summary>
                [XmlAttribute("EvolutionLvl")]
                public byte EvolutionLvl;
                [XmlAttribute("CurrentDisaster")]
                public DisasterFX.TypeOfDisaster CurrentDisaster;
                [XmlAttribute("Emergency")]
                public bool Emergency;
                [XmlElement("Cycle", typeof(CycleTime))]
                public CycleTime Cycle;
				[XmlAttribute("IsFlipped")]
				public bool IsFlipped;
				
                /// <summary>
                /// Reports ID, plot, the X and Z of Position (Y is left out), disaster, emergency
                /// flag and cycle type. ID "Tent" at X 3, Z 5 gives "Tent at pos=&lt;plot&gt;-( 3;
                /// 5 ) : d=None e=False tC=Building". Cycle is dereferenced, so it must be set
                /// before calling.
                /// </summary>
                public override string ToString()
                {
                    return string.Format("{0} at pos={1}-( {2}; {3} ) : d={4} e={5} tC={6}", ID, PlotID, Position.x, Position.z, CurrentDisaster, Emergency, Cycle.type);
                }
            }
        }
    }
    #endregion

    #region CityBuilderGrid
    [Serializable]
    public class CityBuilderGrid
    {
        public List<PlotGrid> globalGrid;
        [Serializable]
        public class PlotGrid
        {
            /// <summary>
            /// An array of a simple type in an attribute is written as one space-separated list. A
            /// grid of [0, 3, -1] becomes Map="0 3 -1", and each entry must fit in a short.
            /// </summary>
            [XmlAttribute("Map")]
            public short[] grid;
        }
    }

    #endregion

    #region Task
    /// <summary>
    /// Task definitions for the city builder. TaskSettings has no mapping attribute, so it is a
    /// wrapper element of &lt;Settings&gt; children.
    /// </summary>
    [Serializable]
    public class CityBuilderTasks
    {
        public List<Settings> TaskSettings;

        [Serializable]
        public class Settings
        {
			/// <summary>
			/// Builds a new Settings and copies each listed member from the original.
			/// </summary>
			public static Settings deepCopy(Settings originalSetting)
			{
				// A null original yields a fresh default Settings rather than null.
				Settings newTask = new Settings();
				if(originalSetting != null)
				{
					// String.Copy throws ArgumentNullException for null, so ID, name and
					// description must all be set on the original before copying.
					newTask.ID = String.Copy(originalSetting.ID);
					newTask.name = String.Copy(originalSetting.name);
					newTask.description = String.Copy(originalSetting.description);
					newTask.priorityInTaskMenu = originalSetting.priorityInTaskMenu;
					newTask.category = originalSetting.category;
					newTask.minLevel = originalSetting.minLevel;
					newTask.maxLevel = originalSetting.maxLevel;
					newTask.TimeActionSecond = originalSetting.TimeActionSecond;
					// reward is a List, so this assigns the same list object. Both settings then
					// share one reward list, and changes made through either are seen by both.
					newTask.reward = originalSetting.reward;
					newTask.rewardExp = originalSetting.rewardExp;
					newTask.targetBuildingID = originalSetting.targetBuildingID;
					newTask.myPathPos = new Vector2(originalSetting.myPathPos.x, originalSetting.myPathPos.y);
					newTask.targetPlot = originalSetting.targetPlot;
					newTask.categoryTargetBuilding = originalSetting.categoryTargetBuilding;
					newTask.soloOrCoop = originalSetting.soloOrCoop;
					newTask.state = originalSetting.state;
					// Goes through the Date property. The read may first restore date from
					// dateBinary, and the write sets both date and dateBinary on the copy.
					newTask.Date = originalSetting.Date;
				}
				return newTask;
			}

			[XmlAttribute("ID")]
			public string ID;

			[XmlAttribute("Name")]
			public string name;

            [XmlAttribute("Description")]
            public string description;

            [XmlAttribute("priorityInTaskMenu")]
            public int priorityInTaskMenu;

			/// <summary>
			/// Read by the XmlEnum names of CATEGORYEXP, which here match the member names.
			/// </summary>
			[XmlAttribute("Category")]
			public CATEGORYEXP category;

			[XmlAttribute("minLevel")]
			public int minLevel;

			[XmlAttribute("maxLevel")]
			public int maxLevel;

			[XmlAttribute("Timer")]
			public int TimeActionSecond;

            public List<Currencies.LocalCurrency> reward;

            [XmlElement("RewardExp", typeof(int))]
			public int rewardExp;

            /// <summary>
            /// Starts as null, so a task without a TargetBuildingID attribute has no target id.
            /// </summary>
            [XmlAttribute("TargetBuildingID")]
            public string targetBuildingID = null;

            [XmlElement("TargetPos", typeof(Vector2))]
            [HideInInspector]
            public Vector2 myPathPos;

            [XmlElement("TargetPlot", typeof(int))]
            public int targetPlot;

            [XmlAttribute("CategoryTargetBuilding")]
            public CityBuilderBuildingsSettings.Settings.TypeOfBuilding categoryTargetBuilding;

			[XmlAttribute("SoloOrCoop")]
			public SOLOCOOP soloOrCoop;

			[XmlAttribute("State")]
			public bool state;

			/// <summary>
			/// The Beginning attribute, backed by dateBinary with the same restore-when-default
			/// rule as the other date pairs.
			/// </summary>
			[XmlAttribute("Beginning")]
			public System.DateTime date;
			public long dateBinary;

			[XmlIgnore]
			public System.DateTime Date
			{
				get
				{
					if (date == default(System.DateTime))
					{
						date = System.DateTime.FromBinary(dateBinary);
					}
					return date;
				}
				set
				{
					date = value;
					dateBinary = value.ToBinary();
				}
			}
		}

    }
    #endregion

    #region Mission
    [Serializable]
    public class RewardExp
    {
        [XmlAttribute("Category")]
        public CATEGORYEXP category;

        [XmlAttribute("XP")]
        public int xp;
    }

    /// <summary>
    /// Mission goal. countValide and ConditionOK are hidden from the inspector but still written to
    /// XML. The attribute is spelled categorieBulding, and files must match that spelling exactly.
    /// </summary>
    [Serializable]
    public class Goals
    {
        [XmlAttribute("WinCondition")]
        public UNLOCKEDWIN WinCondition;

        [XmlAttribute("categorieBulding")]
        public CityBuilderBuildingsSettings.Settings.TypeOfBuilding categorieBulding;

        [XmlAttribute("ElementID")]
        public string ElementID;

        [XmlAttribute("countValide")]
        [HideInInspector]
        public int countValide;

        [XmlAttribute("ConditionOK")]
        [HideInInspector]
        public bool ConditionOK;

        [XmlAttribute("Description")]
        public string description;

        [XmlAttribute("count")]
        public int count;
    }

    /// <summary>
    /// One integer field, IdOrLevelUnlock, serves both UNLOCKEDMISSION categories.
    /// </summary>
    [Serializable]
    public class UnlockCondition
    {
        [XmlAttribute("Category")]
        public UNLOCKEDMISSION categoryUnlock;

        [XmlAttribute("idOrLevelUnlock")]
        public int IdOrLevelUnlock;
    }

    /// <summary>
    /// Mission definitions. goals, reward and IdBuildingUnlock are wrapper lists with no
    /// initializer, so each is null when its element is missing.
    /// </summary>
    [Serializable]
    public class CityBuilderMission
    {
        public List<Settings> MissionSettings;

        [Serializable]
        public class Settings
        {
            [XmlAttribute("ID")]
            public string ID;

            [XmlAttribute("Tips")]
            public string tips;

            [XmlAttribute("levelCampingForUnlock")]
            public int levelCampingForUnlock;

            [XmlAttribute("MissionFinishForUnlock")]
            public string MissionFinishForUnlock;

            [XmlAttribute("autoStart")]
            public bool autoStart;

            [XmlAttribute("iconMission")]
            public string IconMission;

            [XmlAttribute("TextureStart")]
            public string CharacterDialogueStart;

            [XmlAttribute("ScenarioStart")]
            public string scenarioStart;

            [XmlAttribute("TextureEnd")]
            public string CharacterDialogueEnd;

            [XmlAttribute("ScenarioEnd")]
            public string scenarioEnd;

            public List<Goals> goals;
            public List<Currencies.LocalCurrency> reward;

            [XmlAttribute("xpGlobal")]
            public int xpGlobal;

            public List<string> IdBuildingUnlock;

            [XmlAttribute("active")]
            [HideInInspector]
            public bool active;

            [XmlAttribute("finish")]
            [HideInInspector]
            public bool Finish;

            [XmlAttribute("skipMissionCost")]
            public int skipMissionCost;

            [XmlAttribute("Goto")]
            public string GoTo;

            /// <summary>
            /// Read-only view of IconMission with every '%' replaced by '/', so "icons%mission%a"
            /// becomes "icons/mission/a". XmlIgnore keeps it out of the XML, and a null IconMission
            /// throws on read.
            /// </summary>
            [XmlIgnore]
            public string iconMission
            {
                get
                {
                    return IconMission.Replace("%", "/");
                }
            }
        }
    }
    #endregion

    #region TypeOfProgression

    /// <summary>
    /// XmlEnum sets the text used in files, so XML spells these as given, accents included
    /// ("Bâtiments", "Décorations"), while code uses the unaccented member names.
    /// </summary>
    public enum CATEGORIE
    {
        [XmlEnum("staff")]
		staff = 0,

		[XmlEnum("Bâtiments")]
		Batiments,

		[XmlEnum("Logements")]
		Logements,

		[XmlEnum("Décorations")]
		Decorations,

		[XmlEnum("Plots")]
		Plots,

		[XmlEnum("loisir")]
		loisir,

		[XmlEnum("commerce")]
		commerce
    }

    public enum CATEGORYEXP
	{
		[XmlEnum("Butler")]
		Butler = 0,

		[XmlEnum("Entertainer")]
		Entertainer,

		[XmlEnum("HR")]
		HR,

		[XmlEnum("Rescuer")]
		Rescuer,

		[XmlEnum("Cleaner")]
		Cleaner,

		[XmlEnum("Xmas")]
		Xmas
	}

    /// <summary>
    /// Files use the upper-case SC and HC, while code uses the lower-case members sc and hc.
    /// </summary>
    public enum REWARD
    {
        [XmlEnum("SC")]
        sc = 0,

        [XmlEnum("HC")]
        hc,

        [XmlEnum("item")]
        item,

		[XmlEnum("smiley")]
		smiley,
    }

    public enum UNLOCKEDMISSION
    {
        [XmlEnum("levelCamping")]
        levelCamping = 0,

        [XmlEnum("MissionFinish")]
        MissionFinish
    }

    /// <summary>
    /// No explicit values, so buyItem is 0 and ownItem is 13. In the XML text every member starts
    /// with a capital letter except ownCharacter.
    /// </summary>
    public enum UNLOCKEDWIN
    {
        [XmlEnum("BuyItem")]
        buyItem,

        [XmlEnum("CompleteTask")]
        CompleteTask,

        [XmlEnum("OwnBuilding")]
        ownBuilding,

        [XmlEnum("StartBuilding")]
        startBuilding,

        [XmlEnum("CollectBuilding")]
        collectBuilding,

        [XmlEnum("SolveDisaster")]
        solveDisaster,

        [XmlEnum("DestroyObstacles")]
        destroyObstacles,

        [XmlEnum("FillPopInHouse")]
        fillPopInHouse,

        [XmlEnum("UsePopInBuilding")]
        usePopInBuilding,
		
		[XmlEnum("ownCharacter")]
		ownCharacter,

        [XmlEnum("PopMax")]
        popMax,

        [XmlEnum("TotalGold")]
        totalGold,

        [XmlEnum("TotalEnergy")]
        totalEnergy,

        [XmlEnum("OwnItem")]
        ownItem,
    }

    /// <summary>
    /// Stored as Solo, Coop or Both in XML. solo is pinned to 0.
    /// </summary>
    public enum SOLOCOOP
    {
        [XmlEnum("Solo")]
        solo = 0,

        [XmlEnum("Coop")]
        coop,

        [XmlEnum("Both")]
        both
    }

    /// <summary>
    /// No XmlEnum names, so the XML uses the member names. None is -1, putting MiniGolf at 0 and
    /// CityBuilder at 3.
    /// </summary>
    public enum TypeOfGame
    {
        None = -1,
        MiniGolf,
        Runner,
        Petanque,
        CityBuilder
    }
    #endregion

    /// <summary>
    /// Experience state for one CATEGORYEXP category: current xp against xpCap, plus a level.
    /// </summary>
    [Serializable]
    public class CompetenceHero
    {
		[XmlAttribute("Category")]
		public CATEGORYEXP category;

		[XmlAttribute("XPCap")]
		public int xpCap;

		[XmlAttribute("CurrentXp")]
		public int CurrentXp;

		[XmlAttribute("level")]
		public int level;
    }

    /// <summary>
    /// Hero definitions. listHero has no mapping attribute, so it is a wrapper of &lt;HeroModel&gt;
    /// children, each with its own EffectList wrapper of &lt;HeroEffects&gt;.
    /// </summary>
    [Serializable]
    public class HerosModel
    {
        public List<HeroModel> listHero;

        [Serializable]
        public class HeroModel
        {
            [XmlAttribute("Name")]
            public string name;

			[XmlAttribute("specialty")]
			public CATEGORYEXP specialty;

			[XmlAttribute("Model")]
            public string model;

			[XmlAttribute("Texture")]
            public string texture;

			[XmlAttribute("headSet")]
			public string headSet;

			[XmlAttribute("chestSet")]
			public string chestSet;

			[XmlAttribute("toolSet")]
			public string toolSet;

			public List<HeroEffects> EffectList;
        }
    }

    /// <summary>
    /// Saved state of one hero: appearance fields, unlock and activity flags, and an optional task
    /// in progress.
    /// </summary>
    [Serializable]
    public class HeroSave
    {
		[XmlAttribute("Name")]
		public string name;

		[XmlAttribute("Model")]
		public string model;

		[XmlAttribute("Texture")]
		public string texture;

		[XmlAttribute("headSet")]
		public string headSet;

		[XmlAttribute("chestSet")]
		public string chestSet;

		[XmlAttribute("toolSet")]
		public string toolSet;

		[XmlAttribute("Unlock")]
		public bool Unlock;

		[XmlAttribute("idHat")]
		public int idHat;

		[XmlAttribute("specialty")]
		public CATEGORYEXP specialty;

		[XmlAttribute("currentActivity")]
		public string currentActivity;

		[XmlAttribute("StartTimerActivity")]
		public int StartTimerActivity;

		[XmlAttribute("Busy")]
		public bool busy;

		[XmlAttribute("OnRoad")]
		public bool onRoad;

		[XmlAttribute("Collect")]
		public bool Collect;

		[XmlElement("TaskSave", typeof(TaskSave))]
		public TaskSave taskSave;

		/// <summary>
		/// The task a hero is working on. date sits in the Beginning attribute and dateBinary backs
		/// it, and both vectors are elements holding x, y and z children.
		/// </summary>
		[Serializable]
		public class TaskSave
		{
			[XmlAttribute("IDTask")]
			public string idTask;

			[XmlAttribute("Beginning")]
			public System.DateTime date;

			[XmlAttribute("IsRepairing")]
			public bool isRepairing;

			[XmlAttribute("SpeedUp")]
			public bool hasSpeedUp;

			public Int64 dateBinary;

			[XmlElement("Position", typeof(Vector3))]
			public Vector3 destination;

			[XmlElement("PosBuilding", typeof(Vector3))]
			public Vector3 PosBuilding;

			[XmlIgnore]
			public System.DateTime Date
			{
				get
				{
					if (date == default(System.DateTime))
					{
						date = System.DateTime.FromBinary(dateBinary);
					}
					return date;
				}
				set
				{
					date = value;
					dateBinary = value.ToBinary();
				}
			}
		}
    }

    #region Vfx

    /// <summary>
    /// A single effect with a type, an optional skill string and a numeric value.
    /// </summary>
    [Serializable]
    public class HeroEffects
    {
		[Serializable]
		public enum EffectType
		{
			[XmlEnum(Name = "None")]
			None = 0,
			[XmlEnum(Name = "BuildTime")]
			BuildTime,
			[XmlEnum(Name = "RepairTime")]
			RepairTime,
			[XmlEnum(Name = "RepairCost")]
			RepairCost,
			[XmlEnum(Name = "LeisureTime")]
			LeisureTime,
			[XmlEnum(Name = "LeisureGain")]
			LeisureGain,
			[XmlEnum(Name = "TaskTime")]
			TaskTime,
			[XmlEnum(Name = "TaskGain")]
			TaskGain
		}

		[XmlAttribute("Type")]
        public EffectType Type = EffectType.None;

		[XmlAttribute("SkillEffect")]
        public string SkillEffect = null;

		[XmlAttribute("EffectValue")]
        public float EffectValue;

        /// <summary>
        /// XmlSerializer uses this constructor, so an effect element without an EffectValue
        /// attribute loads with 1 rather than the 0 a bare float field would give.
        /// </summary>
        public HeroEffects()
        {
            Type = EffectType.None;
            EffectValue = 1;
            SkillEffect = null;
        }

        /// <summary>
        /// Lets code build an effect in one call; skill defaults to null when omitted.
        /// </summary>
        public HeroEffects(EffectType type, float value, string skill = null)
        {
            Type = type;
            EffectValue = value;
            SkillEffect = skill;
        }
    }

    #endregion

    #region Effect Hero

    [Serializable]
    public class HeadSet
    {
		[XmlAttribute("Name")]
		public string name;

		[XmlAttribute("nbStock")]
		public int nbStock;

		[XmlElement("currency", typeof(Currencies.LocalCurrency))]
		public Currencies.LocalCurrency Currency = new Currencies.LocalCurrency();
    }

	#endregion

    #region Equipment
    /// <summary>
    /// Accessory and set catalog. After loading, Init must run before Accessory.relevantSet can be
    /// read.
    /// </summary>
    [Serializable]
    public class HeroAccessories
    {
        [Serializable]
        public enum AccessoryType
        {
            [XmlEnum(Name = "None")]
            None = 0,
            [XmlEnum(Name = "Hat")]
            Hat,
            [XmlEnum(Name = "Chest")]
            Chest,
            [XmlEnum(Name = "Tool")]
            Tool
        }

        public List<Set> SetsList;
        public List<Accessory> AccessoriesList;

        /// <summary>
        /// Builds the reverse links from accessories to the sets that name them, filling each
        /// Accessory.relevantSet. relevantSet is XmlIgnore, so these links are absent after loading
        /// and exist only once this method has run.
        /// </summary>
        public void Init()
        {
            // If either list is missing, no links are built and any existing relevantSet lists
            // stay unchanged.
            if (this.SetsList == null || this.AccessoriesList == null)
                return;

            for (int i = 0; i < this.SetsList.Count; i++)
            {
                for (int j = 0; j < this.SetsList[i].SetAccessories.Count; j++)
                {
                    // Find returns the first accessory whose Id matches, so with duplicate ids
                    // only the first gets the link, and ids with no match are skipped. For
                    // example, a set S1 naming A and B leaves A.relevantSet = [S1] and
                    // B.relevantSet = [S1].
                    Accessory tmp = this.AccessoriesList.Find(x => x.Id == this.SetsList[i].SetAccessories[j]);
                    if (tmp != null)
                    {
                        // The list is created on the first link. Nothing clears it beforehand, so
                        // calling Init a second time appends every set again, and an id repeated
                        // within one set adds that set twice.
                        if (tmp.relevantSet == null)
                            tmp.relevantSet = new List<Set>();
                        tmp.relevantSet.Add(this.SetsList[i]);
                    }


                }

            }

        }

        /// <summary>
        /// Effect is a single &lt;effect&gt; child element. When it is absent, Effect stays null
        /// and DualWielding stays false.
        /// </summary>
        [Serializable]
        public class Accessory
        {
            [XmlAttribute("type")]
            public AccessoryType Type;
            [XmlAttribute("id")]
            public string Id;
            [XmlAttribute("dualWielding")]
            public bool DualWielding = false;
            [XmlElement("effect", typeof(HeroEffects))]
            public HeroEffects Effect = null;

            [XmlIgnore]
            public List<Set> relevantSet = null;
        }

        /// <summary>
        /// SetAccessories is flattened into repeated &lt;setAccessories&gt; string elements. Their
        /// ids are matched against Accessory.Id in Init.
        /// </summary>
        [Serializable]
        public class Set
        {   
            [XmlAttribute("id")]
            public string Id;
            [XmlAttribute("effectBonus")]
            public float EffectBonus;
            [XmlElement("setAccessories", typeof(string))]
            public List<string> SetAccessories;
        }
    }
    #endregion

    #region Achievement
    /// <summary>
    /// Progress of one mission in a save, with the same attribute names as the matching members of
    /// CityBuilderMission.Settings and Goals.
    /// </summary>
    [Serializable]
    public class CityBuilderMissionSaveData
    {
        [XmlAttribute("ID")]
        public string ID;
        [XmlAttribute("countValide")]
        public int countValide;
        [XmlAttribute("active")]
        [HideInInspector]
        public bool active;
        [XmlAttribute("finish")]
        [HideInInspector]
        public bool Finish;
    }
    #endregion

    #region Player Info CityBuilder
    /// <summary>
    /// City builder player save: the Player record plus the shop category banners already seen.
    /// </summary>
    [Serializable]
    public class CityBuilderPlayerSave
    {
        public Player player;

        public List<VisitedShopCategoryBanner> visitedCategoryBanner;

        [Serializable]
        public class Player
        {
            [XmlAttribute("Name")]
			public string name;

			[XmlAttribute("LevelCamping")]
			public int levelCamping;

			[XmlAttribute("XP")]
			public int xp;

			[XmlAttribute("XPCap")]
			public int xpCap;

			[XmlAttribute("NbStars")]
			public int nbStars;

			[XmlAttribute("Pop")]
			public int maxPopulation;

			[XmlAttribute("FreePop")]
			public int freePopulation;

			[XmlAttribute("GoldTotal")]
			public int goldTotal;

			[XmlAttribute("HCTotal")]
			public int hcTotal;

			[XmlAttribute("SmileyTotal")]
			public int smileyTotal;

			[XmlAttribute("EnergyTotal")]
			public int energyTotal;

			[XmlAttribute("SocialLvl")]
			public int socialLvl;

			[XmlAttribute("ConstructRelic")]
			public bool ConstructRelic;

			[XmlAttribute("ConstructSpecial")]
			public bool ConstructSpecial;

			[XmlAttribute("ConstructMinigame")]
			public bool ConstructMinigame;

			/// <summary>
			/// The attribute is spelled ConstructEssantial, and saves must use that exact spelling.
			/// </summary>
			[XmlAttribute("ConstructEssantial")]
			public bool ConstructEssantial;

			[XmlAttribute("ConstructBusiness")]
			public bool ConstructBusiness;

			[XmlAttribute("ConstructLeisure")]
			public bool ConstructLeisure;

			[XmlAttribute("CurrentStepTuto")]
			public int currentStepTuto;

			[XmlAttribute("CurrentFrankyStep")]
			public int currentFrankyStep;

			[XmlAttribute("CurrentStepAds")]
			public int CurrentStepAds;

			/// <summary>
			/// Stored in the DailyAds element. dateAdsBinary backs it, and the DailyAds property
			/// restores from it when the element was absent.
			/// </summary>
			[XmlElement("DailyAds", typeof(DateTime))]
			public System.DateTime dailyAds;
			public Int64 dateAdsBinary;

			[XmlIgnore]
			public System.DateTime DailyAds
			{
				get
				{
					if (dailyAds == default(System.DateTime))
					{
						dailyAds = System.DateTime.FromBinary(dateAdsBinary);
					}
					return dailyAds;
				}
				set
				{
					dailyAds = value;
					dateAdsBinary = value.ToBinary();
				}
			}

			/// <summary>
			/// MissionsStock and MissionComplete start as empty lists, but heros and gambleProgress
			/// have no initializer and stay null until loaded or assigned.
			/// </summary>
			public List<CityBuilderMissionSaveData> MissionsStock = new List<CityBuilderMissionSaveData>();
			public List<string> MissionComplete = new List<string>();
			public List<HeroSave> heros;

			public GamblerProgress gambleProgress;

        };

        [Serializable]
        public class VisitedShopCategoryBanner
        {
            [XmlAttribute("category")]
            public string CategoryName;
            [XmlAttribute("bannerId")]
            public string BannerID;
        }

        /// <summary>
        /// Defaults apply when an element is absent: currentTutoStep starts at -1, degressiveStep
        /// at 1 and lastShotType at SMALLSHOT.
        /// </summary>
        [Serializable]
        public class GamblerProgress
        {
            [XmlElement("alreadyPlayed")]
            public bool alreadyPlayed;

            [XmlElement("tutoDone")]
            public bool tutoDone;

            [XmlElement("tutoStep")]
            public int currentTutoStep = -1;

            [XmlElement("degressiveStep")]
            public int degressiveStep = 1;

            [XmlElement("lastShotType")]
            public GamblingSettings.ShotType lastShotType = GamblingSettings.ShotType.SMALLSHOT;
        }

    }
    #endregion

    #region Player Timer 
    /// <summary>
    /// Timers saved across sessions: a disconnection date pair, flash sales, an emergency countdown
    /// and a daily combo.
    /// </summary>
    [Serializable]
	public class PlayerTimer
	{
		[XmlElement("DisconnectionDate", typeof(DateTime))]
		public System.DateTime disconnectionDate;
			public Int64 disconnectionDateBinary;


		[XmlIgnore]
		public System.DateTime DisconnectionDate
		{
			get
			{
				if (disconnectionDate == default(System.DateTime))
				{
					disconnectionDate = System.DateTime.FromBinary(disconnectionDateBinary);
				}
				return disconnectionDate;
			}
			set
			{
				disconnectionDate = value;
				disconnectionDateBinary = value.ToBinary();
			}
		}

        /// <summary>
        /// Initialized, so a save without a &lt;FlashSales&gt; element still has an empty
        /// FlashSales object.
        /// </summary>
        [XmlElement("FlashSales", typeof(FlashSales))]
        public FlashSales flashSales = new FlashSales();

        /// <summary>
        /// finishSales is backed by finishSalesBinary, with the same restore-when-default rule as
        /// the other date pairs. itemId starts as an empty list.
        /// </summary>
        [Serializable]
        public class FlashSales
        {
            [XmlElement("finishSales", typeof(DateTime))]
            public System.DateTime finishSales;
            public Int64 finishSalesBinary;

            public List<string> itemId = new List<string>();

            [XmlIgnore]
            public System.DateTime FinishSales
            {
                get
                {
                    if (finishSales == default(System.DateTime))
                    {
                        finishSales = System.DateTime.FromBinary(finishSalesBinary);
                    }
                    return finishSales;
                }
                set
                {
                    finishSales = value;
                    finishSalesBinary = value.ToBinary();
                }
            }
        }
        
		[XmlElement("TimeRemainingForEmergency", typeof(int))]
		public int TimeRemainingForEmergency;

		/// <summary>
		/// Initialized with a new Combo, so the member is not null when the element is missing.
		/// </summary>
		[XmlElement("DailyCombo", typeof(DailyCombo.Combo))]
		public DailyCombo.Combo dailyComboStatus = new DailyCombo.Combo();
	}
	#endregion

	#region DailyReward
    /// <summary>
    /// Daily rewards grouped by week. AllReward lists WeekReward entries, and each holds its
    /// DailyReward items with one currency apiece.
    /// </summary>
    [Serializable]
    public class DailyRewardSystem
    {
        [Serializable]
        public class DailyReward
        {
			[XmlAttribute("Name")]
			public string name;

			[XmlElement("currency", typeof(Currencies.LocalCurrency))]
			public Currencies.LocalCurrency Currency = new Currencies.LocalCurrency();
        }

        [Serializable]
        public class WeekReward
        {
			[XmlAttribute("Name")]
			public string name;

			public List<DailyReward> weekReward;
        }

        public List<WeekReward> AllReward;
    }
    #endregion

    #region MicroGameCityBuilder
    /// <summary>
    /// Micro game configuration: one Rules element and a wrapper list of Enemy entries.
    /// </summary>
    [Serializable]
    public class MicroGame
    {
        public Rules rules;
        public List<Enemy> listEnemy;

        /// <summary>
        /// All values are attributes. timerGame is the only float, and the rest are whole numbers
        /// apart from the dialEnd string.
        /// </summary>
        [Serializable]
        public class Rules
        {
			[XmlAttribute("delay")]
			public int delay;

			[XmlAttribute("randomPercentage")]
			public int randomPercentage;

			[XmlAttribute("timerGame")]
			public float timerGame;

			[XmlAttribute("nbLife")]
			public int nbLife;

			[XmlAttribute("NbWave")]
			public int nbWave;

			[XmlAttribute("DistanceSpawn")]
			public int distanceSpawn;

			[XmlAttribute("DistanceDead")]
			public int DistanceDead;

			[XmlAttribute("MinEnemy")]
			public int MinEnemy;

			[XmlAttribute("MaxEnemy")]
			public int MaxEnemy;

			[XmlAttribute("LimiteNbLowLevel")]
			public int limiteNbLowLevel;

			[XmlAttribute("LimiteNbEnemyLowLevel")]
			public int limiteNbEnemyLowLevel;

			[XmlAttribute("dialEnd")]
			public string dialEnd;
		}

        [Serializable]
        public class Enemy
        {
			[XmlAttribute("Name")]
			public string name;

			[XmlAttribute("Speed")]
			public float speed;

			[XmlAttribute("Label")]
			public string label;

			[XmlAttribute("npc")]
			public string npc;
        }
    }
    #endregion

    #region ElementsCity
    /// <summary>
    /// Plot contents for the city. Each plot has named groups with a count in randomElement and
    /// named fixed placements in ElementFixe.
    /// </summary>
    [Serializable]
    public class ElementsCity
    {
        public List<Plot> plots;

        [Serializable]
        public class Plot
        {
			[XmlAttribute("Name")]
			public string name;

			public List<ElementGroup> randomElement;
			public List<ElementPos> ElementFixe;
        }

        [Serializable]
        public class ElementGroup
        {
			[XmlAttribute("Name")]
			public string name;

			[XmlAttribute("Count")]
			public int count;
        }

        [Serializable]
        public class ElementPos
        {
			[XmlAttribute("Name")]
			public string ID;

			/// <summary>
			/// A Vector2 element, written with &lt;x&gt; and &lt;y&gt; children.
			/// </summary>
			[XmlElement("Position", typeof(Vector2))]
			public Vector2 position;
        }
    }
    #endregion

    #region XpCap

    /// <summary>
    /// xpCap has no mapping attribute, so it is written as &lt;xpCap&gt; wrapping &lt;int&gt;
    /// children. listobjUnlock pairs two string ids per entry.
    /// </summary>
    [Serializable]
    public class XpCap
    {
        public List<int> xpCap;
        public List<objUnlock> listobjUnlock;

        [Serializable]
        public class objUnlock
        {
			[XmlAttribute("obj1")]
			public string obj1;

			[XmlAttribute("obj2")]
			public string obj2;
        }
    }

    /// <summary>
    /// platformsTypeGift holds Unity RuntimePlatform values, written by member name. gift is a
    /// wrapper list of currency elements.
    /// </summary>
    [Serializable]
    public class RewardGift
    {
        [XmlAttribute("PlayerPrefsKey")]
        public string playprefsKey;

        [XmlAttribute("LvLMini")]
        public int lvlMini;

        public List<RuntimePlatform> platformsTypeGift;
        public List<Currencies.LocalCurrency> gift;
    }
    #endregion

    #region NewGameData
    /// <summary>
    /// Starting values for a new game. Currency bases and version are attributes, while
    /// IdObjInventory is a wrapper of &lt;string&gt; ids.
    /// </summary>
    [Serializable]
    public class NewGameData
    {
        [XmlAttribute("BaseSc")]
		public int baseSc;

        [XmlAttribute("BaseHc")]
		public int baseHc;

        [XmlAttribute("BaseSmiley")]
		public int baseSmiley;

		[XmlAttribute("BasePowerUp")]
		public int basePowerUp;

		[XmlAttribute("Version")]
        public string version;

        public List<string> IdObjInventory;
        [XmlElement("RewardGift", typeof(RewardGift))]
        public RewardGift rewardGift;
    } 
    #endregion

    #region XpCapCompetence
    /// <summary>
    /// xpStart is an attribute, and gainXpPlayer is a wrapper of &lt;int&gt; children.
    /// </summary>
    [Serializable]
    public class XpCapCompetence
	{
		[XmlAttribute("xpStart")]
		public int xpStart;

		public List<int> gainXpPlayer;
	}
    #endregion

    #region TutoCityDataXML
    /// <summary>
    /// City builder tutorial script: stepTuto lists the steps, with optional dialogue, mask, arrow,
    /// build and camera data per step.
    /// </summary>
    [Serializable]
    public class TutoCityData
    {
        public List<StepTuto> stepTuto;

        /// <summary>
        /// None is -1 and SC is pinned to 0, so HC through STARS are 1 to 10.
        /// </summary>
        public enum InterfaceTuto
        {
            None = -1,
            SC = 0,
            HC,
            XP,
            MENU,
            SHOP,
            SMILEY,
            POP,
            MISSION,
            STAFF,
            ENERGY,
            STARS
        }

        /// <summary>
        /// position has no mapping attribute, so it is a &lt;position&gt; child element holding a
        /// PositionDial member name, where middle is 0.
        /// </summary>
        [Serializable]
        public class DialogueInfoTuto
        {
            public enum PositionDial
            {
                middle = 0,
                top,
                bottom,
                topGambling
            }

            [XmlAttribute("Character")]
            public string character;

            [XmlAttribute("Dialogue")]
            public string dialogue;

            public PositionDial position;
        }

        /// <summary>
        /// Each vector is a child element with &lt;x&gt; and &lt;y&gt; children.
        /// </summary>
        [Serializable]
        public class MaskInfoTuto
        {
            [XmlElement("posMask", typeof(Vector2))]
            public Vector2 posMask;

            [XmlElement("sizeMask", typeof(Vector2))]
            public Vector2 sizeMask;

            [XmlElement("Anchors", typeof(Vector2))]
            public Vector2 Anchors;
        }

        [Serializable]
        public class ArrowInfoTuto
        {

            [XmlElement("posArrow", typeof(Vector2))]
            public Vector2 posArrow;

            [XmlElement("Anchors", typeof(Vector2))]
            public Vector2 Anchors;
        }

        /// <summary>
        /// Each optional part of a step is a bool attribute next to a separate data member. The two
        /// are independent members, so a file has to set both for a part to be described.
        /// </summary>
        [Serializable]
        public class StepTuto
        {
            public enum Position
            {
                Up,
                Down,
                Right,
                Left
            }

            [XmlAttribute("ID")]
            public string ID;

            [XmlAttribute("TargetClick")]
            public string targetClick;

            [XmlAttribute("InterfaceStep")]
            public bool InterfaceStep;
            [XmlAttribute("InterfaceElement")]
            public InterfaceTuto interfaceElement;

            [XmlAttribute("DialogueStepMission")]
            public bool StepMission;

            [XmlAttribute("DialogueStep")]
            public bool dialogueStep;
            public DialogueInfoTuto dial;

            [XmlAttribute("MaskStep")]
            public bool maskStep;
            public MaskInfoTuto maskInfo;

            [XmlAttribute("ArrowStep")]
            public bool arrowStep;
            [XmlAttribute("positionArrow")]
            public Position positionArrow;

            [XmlAttribute("ArrowCustomStep")]
            public bool arrowCustomStep;
            public ArrowInfoTuto ArrowCustomInfo;

            [XmlAttribute("AltDetection")]
            public bool altDetection;

            [XmlAttribute("categoryShop")]
            public string categoryShop;

            [XmlAttribute("BuildStep")]
            public bool BuildStep;
            [XmlElement("PosBulding", typeof(Vector2))]
            public Vector2 PosBulding;

            [XmlAttribute("focusCamera")]
            public bool focusCamera;
            [XmlElement("PosCamera", typeof(Vector2))]
            public Vector2 PosCamera;
        }
    }
    #endregion

    #region MissionServerData
    /// <summary>
    /// Mission progress as exchanged in this format, with a wrapper list of MissionServer entries.
    /// </summary>
    [Serializable]
    public class MissionServerData
    {
        [Serializable]
        public class MissionServer
        {
            [XmlAttribute("ID")]
            public string ID;

            [XmlAttribute("finish")]
            public bool finish;

            [XmlAttribute("active")]
            public bool active;

            [XmlAttribute("nbTaskOk")]
            public int nbTaskOk;
        }

        public List<MissionServer> listMission;
    }
    #endregion

    #region Disaster
    /// <summary>
    /// Disaster presentation data. DisasterGUI entries map each disaster to an effect holder name
    /// and opening dialogue, while the closing dialogue is shared at the root.
    /// </summary>
    [Serializable]
    public class DisasterFX
    {
        /// <summary>
        /// None is -1, so Hail through Lion are 0 to 14 when cast to int. XML uses the member
        /// names.
        /// </summary>
        [Serializable]
        public enum TypeOfDisaster
        {
            None = -1,
            Hail,
            RiseWater,
            Storm,
            MudSlide,
            LandSlide,
            EarthQuake,
            Tornado,
            Meteor,
            Fire,
            Flooding,
            GasLeak,
            PowerOutage,
            Boar,
            Tiger,
            Lion
        }

        [Serializable]
        public class DisasterGUI
        {
            [XmlAttribute("ID")]
            public TypeOfDisaster disaster;

            [XmlAttribute("FX")]
            public string NameHolderFX;

            [XmlAttribute("Character")]
            public string character;

            [XmlAttribute("DialogueStart")]
            public string dialogueStart;
        }

        public List<DisasterGUI> disasterGUI;

        [XmlAttribute("DialogueEnd")]
        public string dialogueEnd;

        [XmlAttribute("CharacterEnd")]
        public string characterEnd;
    }

    /// <summary>
    /// A wrapper list of &lt;TypeOfDisaster&gt; elements, each holding a member name.
    /// </summary>
    [Serializable]
    public class Disasters
    {
        public List<DisasterFX.TypeOfDisaster> DisastersInProgress;
    }
    #endregion

    #region Dialogue
    /// <summary>
    /// Dialogue triggers. Each Dialogue has a start condition, a level and a building type, plus
    /// its lines.
    /// </summary>
    [Serializable]
    public class DialogueEditor
    {
        [Serializable]
        public enum StartCondition
        {
            lvl,
            construction
        }

        [Serializable]
        public class DialogueInfo
        {
            [XmlAttribute("Dialogue")]
            public string dialogue;

            [XmlAttribute("Character")]
            public string character;
        }

        public List<Dialogue> dialoguesData;
        [Serializable]
        public class Dialogue
        {
            public List<DialogueInfo> dialogues;
			/// <summary>
			/// The start condition is stored in an attribute named ID, holding lvl or construction.
			/// </summary>
			[XmlAttribute("ID")]
			public StartCondition startCondition;
			[XmlAttribute("level")]
			public int level;

			[XmlAttribute("Type")]
			public CityBuilderBuildingsSettings.Settings.TypeOfBuilding CurrentType;
        }
    }
    #endregion

    #region Social
    /// <summary>
    /// Social save data: known players, pending invitations as strings, and the player's social
    /// level and currency.
    /// </summary>
    [Serializable]
    public class Social
    {
        public List<SocialPlayer> players;

        [Serializable]
        public class SocialPlayer
        {
			[XmlAttribute("ID")]
			public int playerId;

			[XmlAttribute("LastVisit")]
			public System.DateTime lastVisit;

            /// <summary>
            /// Same restore-when-default rule as the other date pairs. It reads dateBinary, which
            /// is declared after this property and written as its own element.
            /// </summary>
            [XmlIgnore]
            public System.DateTime LastVisit
            {
                get
                {
                    if (lastVisit == default(System.DateTime))
                    {
                        lastVisit = System.DateTime.FromBinary(dateBinary);
                    }
                    return lastVisit;
                }
                set
                {
                    lastVisit = value;
                    dateBinary = value.ToBinary();
                }
            }
            public Int64 dateBinary;

			[XmlAttribute("GiftCollected")]
			public int giftCollected;

			[XmlAttribute("FacebookID")]
			public string facebookId;

			[XmlAttribute("FriendLvl")]
			public int friendLvl;

			[XmlAttribute("NbStars")]
			public int nbStars;
        }

		public List<string> socialInvitation;

		[XmlAttribute("SocialLvl")]
		public int socialLvl;

		[XmlAttribute("SocialCurrency")]
		public int socialXP;
    }

	/// <summary>
	/// Social level caps: each Step holds a cap value and a decoration label.
	/// </summary>
	[Serializable]
    public class SocialXPCap
    {
        public List<Step> xPStep;

        [Serializable]
        public class Step
        {
			[XmlAttribute("xPCap")]
			public int cap;

			[XmlAttribute("LabelDeco")]
			public string labelDeco;
        }
    }
    #endregion 

    #region Audio
    /// <summary>
    /// Per-source volume settings. Source and Volume are child elements, not attributes.
    /// </summary>
    [Serializable]
    public class SDTweak
    {
        [Serializable]
        public class SoundTweak
        {
            [XmlElement("Source", typeof(string))]
            public string source;

            [XmlElement("Volume", typeof(float))]
            public float volume;
        }

        public List<SoundTweak> SDTweaks;
    }
    #endregion

    #region MiniGameReward
    /// <summary>
    /// minigame and cups are plain members and serialize as child elements. cupPerWorld is a
    /// wrapper of &lt;int&gt; children.
    /// </summary>
    [Serializable]
    public class MiniGameReward
    {
		public string minigame;

		public Cups cups;

		[Serializable]
		public class Cups
		{
			public List<int> cupPerWorld;
		}
	}
    #endregion

    #region Achievement
    /// <summary>
    /// Every member is a plain public field, so each achievement is written entirely as child
    /// elements.
    /// </summary>
    [Serializable]
    public class Achievements
    {
        public List<Achievement> LAchievements;
				
        [Serializable]
        public class Achievement
        {
            public string name;
            public string id;
            public int step;
        }
    }

    #endregion

    #region Gambling
    /// <summary>
    /// Gambling tuning: rating and category percentages, shot counts, per-try costs, base currency
    /// rewards and tutorial steps.
    /// </summary>
    [Serializable]
    public class GamblingSettings
    {
        [XmlElement("ratings")]
        public Ratings ratings;

        [XmlElement("categories")]
        public Cat categories;

        [XmlElement("nbSmallShot")]
        public int smallShot;

        [XmlElement("nbBigShot")]
        public int bigShot;

        /// <summary>
        /// Flattened into repeated &lt;degressiveCost&gt; elements. It starts as null, so it stays
        /// null when none are present.
        /// </summary>
        [XmlElement("degressiveCost")]
        public List<TryCost> tryCost = null;

        [XmlElement("baseCurrencyReward")]
        public List<CurrencyReward> baseCurrencyReward = null;

        [XmlElement("steps")]
        public Steps steps;

        [Serializable]
        public class Ratings
        {
            [XmlElement("ratingsValue")]
            public List<RatingsValue> ratingsValue;

            [Serializable]
            public class RatingsValue
            {
                [XmlAttribute("stars")]
                public int stars;
                [XmlAttribute("percent")]
                public float percent;
            }
        }

        [Serializable]
        public class Cat
        {
            [XmlElement("categoriesValue")]
            public List<CategoriesValue> categoriesValue;

            [Serializable]
            public class CategoriesValue
            {
                [XmlAttribute("id")]
                public string id;
                [XmlAttribute("percent")]
                public float percent;
            }
        }

        [Serializable]
        public class TryCost
        {
            [XmlAttribute("nbTry")]
            public int nbTry;
            [XmlAttribute("launchType")]
            public ShotType launchType;
            [XmlAttribute("cost")]
            public int cost;
        }

        [Serializable]
        public class CurrencyReward
        {
            [XmlAttribute("rating")]
            public int rating;
            [XmlAttribute("type")]
            public Currencies.TypeOfCurrency typeCurrency;
            [XmlAttribute("amount")]
            public int amount;
        }

        [Serializable]
        public class Steps
        {

            [XmlElement("tutoStep")]
            public List<TutoStep> tutoSteps = null;

            [Serializable]
            public class TutoStep
            {
                [XmlAttribute("ID")]
                public int stepID;
                [XmlAttribute("clickTarget")]
                public string stepTarget;
                [XmlAttribute("dialogue")]
                public bool hasDialogue;
                /// <summary>
                /// hasMask is an int, while the neighbouring flags are bools, so it needs a whole
                /// number in the XML.
                /// </summary>
                [XmlAttribute("mask")]
                public int hasMask;
                [XmlAttribute("arrow")]
                public bool hasArrow;
                /// <summary>
                /// Reuses the city builder tutorial dialogue and mask types, so these elements have
                /// the same shape as in TutoCityData.
                /// </summary>
                [XmlElement("dialInfo")]
                public TutoCityData.DialogueInfoTuto dialInfo;
                [XmlElement("maskInfo")]
                public TutoCityData.MaskInfoTuto maskInfo;
            }
        }

        /// <summary>
        /// Explicit values 1 and 10. Casting gives those numbers, while the XML stores SMALLSHOT or
        /// BIGSHOOT as text.
        /// </summary>
        public enum ShotType
        {
            SMALLSHOT = 1,
            BIGSHOOT = 10
        }
    }
    #endregion

    #region MonthlySales

    /// <summary>
    /// Monthly sale list with discount and minimum-cost attributes, starting as null when absent.
    /// </summary>
    [Serializable]
    public class MonthlySales
    {
        [XmlElement("ItemsList", typeof(ItemsList))]
        public ItemsList itemsList = null;

        [Serializable]
        public class ItemsList
        {
            [XmlElement("item", typeof(Item))]
            public List<Item> item;

            [XmlAttribute("HcDiscount")]
            public float HcDiscount;

            [XmlAttribute("ScDiscount")]
            public float ScDiscount;

            [XmlAttribute("MinimumHcCost")]
            public float MinimumHcCost;

            [Serializable]
            public class Item
            {
                [XmlAttribute("id")]
                public string id;

                /// <summary>
                /// A plain DateTime attribute with no binary copy, so it relies only on the
                /// xs:dateTime text in the file.
                /// </summary>
                [XmlAttribute("date")]
                public System.DateTime date;
            }
        }
    }

    #endregion
    #endregion
}
