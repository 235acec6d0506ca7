/*
 * Tests the submodule by playing the game's part. Start writes or deletes SSPSettings.xml,
 * captures the console and lets the submodule add behaviours to a new mission. Spawn then equips
 * an empire agent's shields without a banner and runs each behaviour's OnAgentBuild. A slot whose
 * Banner stays null was left alone. Start must come first, since Spawn uses its mission.
 */
using System;
using System.IO;
using SimpleShieldPatterns;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;

// One class, so the tests that write the settings file or read the console never run in parallel.
public class ShieldPatternTests
{
    /// <summary>
    /// Two layers of ten numbers; the stub's Banner reads their third numbers, 40 and 116, as each
    /// layer's second colour.
    /// </summary>
    const string ClanBanner = "1.9.40.1528.1528.764.764.1.0.0.133.9.116.400.400.764.764.0.0.0";
    /// <summary>
    /// {0} takes the pattern id; maxLevel 20 is inclusive here, since Spawn's default level 20
    /// qualifies and level 21 does not.
    /// </summary>
    const string EmpireRule = "<Rule culture='empire' maxLevel='20'><Pattern id='{0}' angle='45' width='100' height='200' xOffset='-100' yOffset='10'/></Rule>";
    static readonly ItemObject Shield = new ItemObject { ItemType = ItemObject.ItemTypeEnum.Shield };
    static readonly ItemObject Sword = new ItemObject { ItemType = ItemObject.ItemTypeEnum.OneHandedWeapon };
    static readonly string SettingsPath = Path.Combine(Path.GetDirectoryName(typeof(SimpleShieldPatternsSubModule).Assembly.Location), "..", "..", "ModuleData", "SSPSettings.xml");

    // Writes the settings (null: no file) and starts a mission as the game does, returning what the console got.
    static string Start(string rules, out Mission mission)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
        // Deleted first so a file left by an earlier test cannot leak into a run that wants none.
        File.Delete(SettingsPath);
        if (rules != null)
        {
            File.WriteAllText(SettingsPath, "<SSPSettings>" + rules + "</SSPSettings>");
        }
        var console = new StringWriter();
        Console.SetOut(console);
        mission = new Mission();
        new SimpleShieldPatternsSubModule().OnMissionBehaviourInitialize(mission);
        return console.ToString();
    }

    static Agent Spawn(Mission mission, int level = 20, bool hero = false, string banner = ClanBanner, ItemObject item = null, params EquipmentIndex[] slots)
    {
        var agent = new Agent { IsHuman = true, IsHero = hero, Character = new BasicCharacterObject { Culture = new MBObjectBase { StringId = "empire" }, Level = level } };
        foreach (EquipmentIndex slot in slots)
        {
            // Equipped with no banner, so a non-null Banner after OnAgentBuild can only come from
            // a behaviour.
            var weapon = new MissionWeapon(item ?? Shield, null, null);
            agent.EquipWeaponWithNewEntity(slot, ref weapon);
        }
        var clan = new Banner(banner);
        foreach (MissionBehaviour behaviour in mission.MissionBehaviours)
        {
            behaviour.OnAgentBuild(agent, clan);
        }
        return agent;
    }

    [Fact]
    public void ValidSettingsAddTheBehaviour()
    {
        Assert.Equal("", Start(string.Format(EmpireRule, 5), out Mission mission));
        Assert.Single(mission.MissionBehaviours);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("<Rule culture='empire'/><Rule culture='empire'/>")]
    public void BadSettingsShowTheErrorAndAddNothing(string rules)
    {
        Assert.Contains("Error occured while trying to retrieve mod settings", Start(rules, out Mission mission));
        Assert.Empty(mission.MissionBehaviours);
    }

    [Theory]
    [InlineData("5", "5.116.40.100.200.668.778.1.0.45.503.0.0.0.0.764.764.1.0.0")]
    [InlineData("11", "11.40.116.100.200.668.778.1.0.45.503.0.0.0.0.764.764.1.0.0")]
    public void QualifyingShieldGetsPatternInBannerColours(string patternId, string expected)
    {
        Start(string.Format(EmpireRule, patternId), out Mission mission);
        Assert.Equal(expected, Spawn(mission, slots: EquipmentIndex.Weapon1).Equipment[EquipmentIndex.Weapon1].Banner.Code);
    }

    [Fact]
    public void AgentsThatDoNotQualifyKeepTheirShields()
    {
        Start(string.Format(EmpireRule, 5), out Mission mission);
        // Level 21 exceeds maxLevel, heroes are skipped, a one-layer banner does not qualify, and
        // a sword is not a shield.
        Assert.Null(Spawn(mission, level: 21, slots: EquipmentIndex.Weapon1).Equipment[EquipmentIndex.Weapon1].Banner);
        Assert.Null(Spawn(mission, hero: true, slots: EquipmentIndex.Weapon1).Equipment[EquipmentIndex.Weapon1].Banner);
        Assert.Null(Spawn(mission, banner: "1.9.40.1528.1528.764.764.1.0.0", slots: EquipmentIndex.Weapon1).Equipment[EquipmentIndex.Weapon1].Banner);
        Assert.Null(Spawn(mission, item: Sword, slots: EquipmentIndex.Weapon1).Equipment[EquipmentIndex.Weapon1].Banner);
    }

    [Fact]
    public void ShieldSlotsShareOneCachedBanner()
    {
        Start(string.Format(EmpireRule, 5), out Mission mission);
        Agent first = Spawn(mission, slots: new[] { EquipmentIndex.WeaponItemBeginSlot, EquipmentIndex.Weapon3 });
        Banner banner = first.Equipment[EquipmentIndex.WeaponItemBeginSlot].Banner;
        Assert.NotNull(banner);
        // Same instance, not merely equal codes: both slots of one agent and a later agent share
        // one banner object.
        Assert.Same(banner, first.Equipment[EquipmentIndex.Weapon3].Banner);
        Assert.Same(banner, Spawn(mission, slots: EquipmentIndex.Weapon2).Equipment[EquipmentIndex.Weapon2].Banner);
    }
}
