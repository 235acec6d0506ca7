// Stand-in for the game's API (TaleWorlds.*): only the members that the mod calls, and the
// constructors and getters that the game's side (example/, tests/) needs; not the game itself.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.ObjectSystem
{
    public class MBObjectBase
    {
        public string StringId { get; set; }
    }
}

namespace TaleWorlds.Library
{
    public static class Extensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();
    }

    public class InformationMessage
    {
        public InformationMessage(string information) { Information = information; }
        public string Information { get; }
    }

    public static class InformationManager
    {
        // The game shows the text in its message log; here it goes to the console.
        public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);
    }
}

namespace TaleWorlds.Core
{
    public static class MBRandom
    {
        private static readonly Random random = new Random();
        public static int RandomInt(int maxValue) => random.Next(maxValue);
    }

    public enum EquipmentIndex { WeaponItemBeginSlot, Weapon1, Weapon2, Weapon3 }

    public class ItemModifier { }

    public class ItemObject
    {
        public enum ItemTypeEnum { Shield, OneHandedWeapon }
        public ItemTypeEnum ItemType { get; set; }
    }

    public struct MissionWeapon
    {
        public MissionWeapon(ItemObject item, ItemModifier itemModifier, Banner banner)
        {
            Item = item;
            ItemModifier = itemModifier;
            Banner = banner;
        }
        public ItemObject Item { get; }
        public ItemModifier ItemModifier { get; }
        public Banner Banner { get; }
        // Null for an empty slot.
        public ItemObject CurrentUsageItem => Item;
    }

    public class BasicCharacterObject
    {
        public MBObjectBase Culture { get; set; }
        public int Level { get; set; }
    }

    public class BannerData
    {
        public int ColorId2 { get; set; }
    }

    public class Banner
    {
        // A code is dot-separated numbers, ten per layer: mesh id, first colour, second colour, ...
        public Banner(string code)
        {
            Code = code;
            int[] numbers = code.Split('.').Select(int.Parse).ToArray();
            for (int i = 0; i + 10 <= numbers.Length; i += 10)
            {
                BannerDataList.Add(new BannerData { ColorId2 = numbers[i + 2] });
            }
        }
        public string Code { get; }
        public List<BannerData> BannerDataList { get; } = new List<BannerData>();
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        public virtual void OnMissionBehaviourInitialize(Mission mission) { }
    }

    public abstract class MissionBehaviour
    {
        public virtual void OnAgentBuild(Agent agent, Banner banner) { }
    }

    public abstract class MissionLogic : MissionBehaviour { }

    /// <summary>
    /// Built with no arguments here; the game's Mission constructor takes an initializer record and
    /// a mission state.
    /// </summary>
    public class Mission
    {
        public List<MissionBehaviour> MissionBehaviours { get; } = new List<MissionBehaviour>();
        public void AddMissionBehaviour(MissionBehaviour missionBehaviour) => MissionBehaviours.Add(missionBehaviour);
    }

    public class MissionEquipment
    {
        private readonly MissionWeapon[] weapons = new MissionWeapon[4];
        public MissionWeapon this[EquipmentIndex index]
        {
            get => weapons[(int)index];
            internal set => weapons[(int)index] = value;
        }
    }

    public class Agent
    {
        public bool IsHuman { get; set; }
        public bool IsHero { get; set; }
        public BasicCharacterObject Character { get; set; }
        public MissionEquipment Equipment { get; } = new MissionEquipment();
        public void RemoveEquippedWeapon(EquipmentIndex slotIndex) => Equipment[slotIndex] = default(MissionWeapon);
        /// <summary>
        /// Only stores the weapon in the slot; the game's method also creates a new entity for the
        /// weapon in the scene.
        /// </summary>
        public void EquipWeaponWithNewEntity(EquipmentIndex slotIndex, ref MissionWeapon weapon) => Equipment[slotIndex] = weapon;
    }
}
