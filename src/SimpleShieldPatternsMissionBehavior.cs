/*
 * Reads culture-keyed shield rules from an XML settings file at the start of each mission, then
 * repaints the shields of qualifying agents with a generated banner pattern. SSPSettings, Rule and
 * Pattern mirror the XML layout and are filled by XmlSerializer in the submodule, which passes the
 * result to the mission logic. The mission logic's constructor indexes the rules by culture id.
 * OnAgentBuild picks a random pattern from the agent's culture rule and mixes its values with the
 * agent's banner colors into a banner code. It caches the resulting Banner by that code and
 * re-equips every shield slot with it. If reading fails, a message is shown and no mission logic
 * is added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace SimpleShieldPatterns
{
    [XmlRoot("SSPSettings")]
    public class SSPSettings
    {
        [XmlElement("Rule")]
        public List<Rule> Rules = new List<Rule>();
    }

    public class Rule
    {
        [XmlAttribute("culture")]
        public string CultureId = "";
        [XmlAttribute("maxLevel")]
        public int MaxLevel = 99;
        [XmlAttribute("do_affect_heroes")]
        public bool DoAffectHeroes = false;
        [XmlElement("Pattern")]
        public List<Pattern> Patterns = new List<Pattern>();
    }
    public class Pattern
    {
        [XmlAttribute("id")]
        public string Id = "1";
        [XmlAttribute("angle")]
        public string Angle = "0";
        [XmlAttribute("width")]
        public int Width = 1536;
        [XmlAttribute("height")]
        public int Height = 1536;
        [XmlAttribute("xOffset")]
        public int XOffset = 0;
        [XmlAttribute("yOffset")]
        public int YOffset = 0;
    }

    class SimpleShieldPatternsMissionBehavior : MissionLogic
    {
        private const string bannerCodeFirstSuffix = ".1.0.";
        private const string bannerCodeSecondSuffix = ".503.0.0.0.0.764.764.1.0.0";
        private const int bannerBaseOffset = 768;
        /// <summary>
        /// Maps a culture StringId to its rule; an absent culture attribute is stored under the
        /// default empty string.
        /// </summary>
        private Dictionary<string, Rule> rules = new Dictionary<string, Rule>();
        /// <summary>
        /// Caches one Banner per distinct banner code, so agents sharing a pattern and colors reuse
        /// the same instance for this mission.
        /// </summary>
        private Dictionary<string, Banner> banners = new Dictionary<string, Banner>();

        public SimpleShieldPatternsMissionBehavior(SSPSettings settings)
        {
            foreach (Rule rule in settings.Rules)
            {
                // Add throws on a repeated culture id; this is caught in the submodule, so that
                // mission gets no pattern behavior.
                this.rules.Add(rule.CultureId, rule);
            }
        }

        public override void OnAgentBuild(Agent agent, Banner inBanner)
        {
            base.OnAgentBuild(agent, inBanner);


            // At least two banner layers are required because colors are read from indices 0 and 1
            // below.
            if (agent.IsHuman && inBanner != null && inBanner.BannerDataList.Count > 1 && (IsShield(agent.Equipment[EquipmentIndex.WeaponItemBeginSlot])
                || IsShield(agent.Equipment[EquipmentIndex.Weapon1]) || IsShield(agent.Equipment[EquipmentIndex.Weapon2])
                || IsShield(agent.Equipment[EquipmentIndex.Weapon3])))
            {
                // Agents whose culture has no rule, or whose rule lists no patterns, keep their
                // original shields.
                if (rules.TryGetValue(agent.Character.Culture.StringId, out Rule rule) && !rule.Patterns.IsEmpty())
                {
                    // Checks whether agent is qualified for given shield pattern, based on rule.
                    if (agent.Character.Level <= rule.MaxLevel && (rule.DoAffectHeroes || !agent.IsHero))
                    {
                        int primaryColor = inBanner.BannerDataList[0].ColorId2;
                        int secondaryColor = inBanner.BannerDataList[1].ColorId2;
                        // RandomInt(Count) yields an index from 0 to Count - 1, so each listed
                        // pattern is equally likely for each agent.
                        Pattern pattern = rule.Patterns[MBRandom.RandomInt(rule.Patterns.Count)];

                        // Only pattern id "11" swaps the two colors before the code is built.
                        if (pattern.Id == "11")
                        {
                            int tempColor = primaryColor;
                            primaryColor = secondaryColor;
                            secondaryColor = tempColor;
                        }

                        // Constructing a bannerCode
                        string bannerCode = pattern.Id + "." + secondaryColor.ToString() + "." + primaryColor.ToString() +
                            "." + pattern.Width.ToString() + "." + pattern.Height.ToString() +
                            "." + (bannerBaseOffset + pattern.XOffset).ToString() + "." + (bannerBaseOffset + pattern.YOffset).ToString()
                            + bannerCodeFirstSuffix + pattern.Angle + bannerCodeSecondSuffix;

                        // Builds bannerCode into Banner, so it can be applied.
                        if (!banners.TryGetValue(bannerCode, out Banner banner))
                        {
                            // With id "1", secondary 5, primary 3, default size, zero offsets and
                            // angle "0", the code is
                            // "1.5.3.1536.1536.768.768.1.0.0.503.0.0.0.0.764.764.1.0.0".
                            banner = new Banner(bannerCode);
                            banners.Add(bannerCode, banner);
                        }
                        // Every checked slot is passed, and TryReplaceShield skips any slot that
                        // holds no shield.
                        TryReplaceShield(agent, banner, EquipmentIndex.WeaponItemBeginSlot);
                        TryReplaceShield(agent, banner, EquipmentIndex.Weapon1);
                        TryReplaceShield(agent, banner, EquipmentIndex.Weapon2);
                        TryReplaceShield(agent, banner, EquipmentIndex.Weapon3);
                    }
                }
            }
        }

        // Checks whether the given weapon is an Agent's shield.
        private bool IsShield(MissionWeapon weapon)
        {
            // CurrentUsageItem is tested first, so Item's type is read only when a usage item is
            // present.
            return weapon.CurrentUsageItem != null && weapon.Item.ItemType == ItemObject.ItemTypeEnum.Shield;
        }

        // Checks whether the given agent's weapon in the given slot is a shield, and re-equips it with the given banner.
        private void TryReplaceShield(Agent agent, Banner banner, EquipmentIndex equipmentIndex)
        {
            MissionWeapon weapon = agent.Equipment[equipmentIndex];
            if (weapon.CurrentUsageItem != null && weapon.Item.ItemType == ItemObject.ItemTypeEnum.Shield)
            {
                // Keeps the item and its modifier and changes only the banner.
                MissionWeapon newWeapon = new MissionWeapon(weapon.Item, weapon.ItemModifier, banner);
                // The old weapon is removed before the rebuilt one is equipped into the same slot.
                agent.RemoveEquippedWeapon(equipmentIndex);
                agent.EquipWeaponWithNewEntity(equipmentIndex, ref newWeapon);
            }
        }
    }

    public class SimpleShieldPatternsSubModule : MBSubModuleBase
    {
        /// <summary>
        /// Overwritten on each mission initialization, so changes to the file apply from the next
        /// mission.
        /// </summary>
        SSPSettings settings;

        public override void OnMissionBehaviourInitialize(Mission mission)
        {
            base.OnMissionBehaviourInitialize(mission);

            try
            {
                // Retrieves mod settings
                // Settings are read from ModuleData two directories above the assembly's folder.
                string path = Path.Combine(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "..", "..")), "ModuleData", "SSPSettings.xml");

                XmlSerializer deserializer = new XmlSerializer(typeof(SSPSettings));
                using (StreamReader reader = new StreamReader(path))
                {
                    settings = (SSPSettings)deserializer.Deserialize(reader);
                }

                mission.AddMissionBehaviour(new SimpleShieldPatternsMissionBehavior(settings));
            }
            catch (Exception)
            {
                // Any failure ends up here, whether from a missing file, invalid XML or a
                // duplicate culture, and the mission then runs with unchanged shields.
                InformationManager.DisplayMessage(new InformationMessage("SimpleShieldPatterns: Error occured while trying to retrieve mod settings."));
            }
        }
    }
}
