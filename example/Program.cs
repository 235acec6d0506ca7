// Plays the game's part, run from the module folder (the repository's root): loads the module
// named in SubModule.xml, starts one mission and spawns a few agents into it.
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

// Plays the game's part from the module folder: reads the first SubModule entry of SubModule.xml,
// loads the DLL it names from bin/Win64_Shipping_Client, creates the class it names and lets it
// add behaviours to one new mission. Each Spawn call then builds an agent, equips weapons carrying
// the given banner, hands the agent to every added behaviour and prints what is left on its shield
// slots.
XElement subModule = XDocument.Load("SubModule.xml").Root.Element("SubModules").Element("SubModule");
// Throws if that entry lacks the named element or its value attribute.
string Value(string name) => subModule.Element(name).Attribute("value").Value;
Assembly dll = Assembly.LoadFrom(Path.GetFullPath(Path.Combine("bin", "Win64_Shipping_Client", Value("DLLName"))));
var module = (MBSubModuleBase)Activator.CreateInstance(dll.GetType(Value("SubModuleClassType")));
var mission = new Mission();
module.OnMissionBehaviourInitialize(mission);

var shield = new ItemObject { ItemType = ItemObject.ItemTypeEnum.Shield };
var sword = new ItemObject { ItemType = ItemObject.ItemTypeEnum.OneHandedWeapon };
string clanBanner = "1.40.40.1528.1528.764.764.1.0.0.133.116.116.400.400.764.764.0.0.0";

void Spawn(string culture, int level, bool hero, string banner, params (EquipmentIndex Slot, ItemObject Item)[] weapons)
{
    var clan = new Banner(banner);
    var agent = new Agent { IsHuman = true, IsHero = hero, Character = new BasicCharacterObject { Culture = new MBObjectBase { StringId = culture }, Level = level } };
    foreach (var (slot, item) in weapons)
    {
        var weapon = new MissionWeapon(item, null, clan);
        agent.EquipWeaponWithNewEntity(slot, ref weapon);
    }
    // Runs after equipping, so the behaviours find the weapons already in their slots.
    foreach (MissionBehaviour behaviour in mission.MissionBehaviours)
    {
        behaviour.OnAgentBuild(agent, clan);
    }
    Console.WriteLine($"{culture} level {level}{(hero ? " hero" : "")}:");
    foreach (var (slot, item) in weapons)
    {
        // Reference comparison: only slots holding the shared shield object are printed, so the
        // sword-only agent prints just its header line.
        if (item == shield)
        {
            Console.WriteLine($"  {slot} shield: {agent.Equipment[slot].Banner.Code}");
        }
    }
}

Spawn("empire", 5, false, clanBanner, (EquipmentIndex.WeaponItemBeginSlot, sword), (EquipmentIndex.Weapon1, shield));
Spawn("empire", 25, false, clanBanner, (EquipmentIndex.Weapon1, shield));
Spawn("empire", 10, true, clanBanner, (EquipmentIndex.Weapon1, shield));
Spawn("vlandia", 5, false, clanBanner, (EquipmentIndex.WeaponItemBeginSlot, sword));
// Ten numbers give a single-layer banner, unlike clanBanner's two layers.
Spawn("vlandia", 5, false, "1.40.40.1528.1528.764.764.1.0.0", (EquipmentIndex.Weapon1, shield));
Spawn("vlandia", 30, true, clanBanner, (EquipmentIndex.WeaponItemBeginSlot, shield), (EquipmentIndex.Weapon3, shield));
