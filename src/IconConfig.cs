/*
 * Binds every setting to the BepInEx config file and exposes each one as a static entry. The
 * fields stay null until Init runs, and the other files read .Value from them. Icon switches
 * default to on, while combined cooking marks and debug mode default to off. Icon switches are
 * read when icons are swapped, whereas the combined-marks setting is also read on each buff-count
 * change.
 */
using BepInEx.Configuration;

namespace SimplifiedBuffIcons {
	public static class IconConfig {
		public static ConfigEntry<bool> debugMode;

		public static ConfigEntry<bool> stackedChefMarks;
		public static ConfigEntry<bool> lantern;
		public static ConfigEntry<bool> clarity;
		public static ConfigEntry<bool> hikersBoots;
		public static ConfigEntry<bool> crowdControl;
		public static ConfigEntry<bool> elusiveAntlers;
		public static ConfigEntry<bool> prayerBeads;
		public static ConfigEntry<bool> freeUnlock;
		public static ConfigEntry<bool> healAndRevive;
		public static ConfigEntry<bool> faradaySpur;
		public static ConfigEntry<bool> totemOfAvarice;
		public static ConfigEntry<bool> parrying;
		public static ConfigEntry<bool> blessing;
		public static ConfigEntry<bool> earthboundVessel;
		public static ConfigEntry<bool> ritualHelmet;
		public static ConfigEntry<bool> stimShot;
		public static ConfigEntry<bool> vengeful;
		public static ConfigEntry<bool> accelerant;
		public static ConfigEntry<bool> bogSlow;
		public static ConfigEntry<bool> haunted;
		public static ConfigEntry<bool> reincarnation;
		public static ConfigEntry<bool> soulCost;
		public static ConfigEntry<bool> hexOfLeaping;
		public static ConfigEntry<bool> infernalMark;
		public static ConfigEntry<bool> gilded;
		public static ConfigEntry<bool> twisted;
		
		/// <summary>
		/// The section and key strings form each entry's stored identity, so renaming either one
		/// makes the file treat it as a new setting with its default value.
		/// </summary>
		public static void Init(ConfigFile configFile) {
			// When this is on, the mark buffs fold into one icon and the separate cooking buffs
			// are hidden.
			stackedChefMarks = configFile.Bind("Chef", "Combined Cooking Marks", false, "Stacks all of chefs \"mark\" buffs into one icon that changes based on which ones are applied.");


			// Each switch below enables swaps in SetNewIcons, and some switches cover several
			// related buffs, such as Ritual Helmet's three.
			lantern = configFile.Bind("Buff Icons", "Bolstering Lantern", true, "");
			clarity = configFile.Bind("Buff Icons", "Clarity", true, "");
			hikersBoots = configFile.Bind("Buff Icons", "Hikers Boots", true, "");
			crowdControl = configFile.Bind("Buff Icons", "Crowd Control", true, "");
			elusiveAntlers = configFile.Bind("Buff Icons", "Elusive Antlers Speed", true, "");
			prayerBeads = configFile.Bind("Buff Icons", "Prayer Beads", true, "");
			freeUnlock = configFile.Bind("Buff Icons", "Free Unlock", true, "");
			healAndRevive = configFile.Bind("Buff Icons", "Heal And Revive Regen", true, "");
			faradaySpur = configFile.Bind("Buff Icons", "Faraday Spur", true, "");
			totemOfAvarice = configFile.Bind("Buff Icons", "Totem Of Avarice", true, "");
			parrying = configFile.Bind("Buff Icons", "Parry", true, "");
			blessing = configFile.Bind("Buff Icons", "Blessing", true, "");
			earthboundVessel = configFile.Bind("Buff Icons", "Earthbound Vessel", true, "");
			ritualHelmet = configFile.Bind("Buff Icons", "Ritual Helmet", true, "");
			stimShot = configFile.Bind("Buff Icons", "Stim Shot", true, "");
			vengeful = configFile.Bind("Buff Icons", "Vengeful", true, "");

			accelerant = configFile.Bind("Debuff Icons", "Accelerant", true, "");
			bogSlow = configFile.Bind("Debuff Icons", "Bog Slow", true, "");
			haunted = configFile.Bind("Debuff Icons", "Haunted", true, "");
			reincarnation = configFile.Bind("Debuff Icons", "Reincarnation Marked", true, "");
			soulCost = configFile.Bind("Debuff Icons", "Soul Cost", true, "");
			hexOfLeaping = configFile.Bind("Debuff Icons", "Hex Of Leaping", true, "");
			infernalMark = configFile.Bind("Debuff Icons", "Infernal Mark", true, "");

			// Each elite switch replaces the icon of that elite's affix buff.
			gilded = configFile.Bind("Elite Icons", "Gilded", true, "");
			twisted = configFile.Bind("Elite Icons", "Twisted", true, "");

			// This gates ExportTexture, so PNG dumps are written only while it is on.
			debugMode = configFile.Bind("Dev", "Debug Mode", false, "This enables certain tools mainly meant for me such as the buff_icon_test command or modified buff icons being dumped on start up.");
		}
	}
}
