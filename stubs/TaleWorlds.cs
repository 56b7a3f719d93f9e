// A plain stand-in for the game host's TaleWorlds.* assemblies, which can't be had here: what the
// mod calls, and what the host's part (example/) needs to drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;

[assembly: InternalsVisibleTo("SettlementStash.Example")]
[assembly: InternalsVisibleTo("SettlementStash.Tests")]

namespace TaleWorlds.Library
{
    public struct Color { }
}

namespace TaleWorlds.Localization
{
    public class TextObject(string text)
    {
        public override string ToString() => text;
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject) { }
    }
}

namespace TaleWorlds.SaveSystem
{
    public class SaveableFieldAttribute : Attribute
    {
        public SaveableFieldAttribute(int localSaveId) { }
    }

    public abstract class SaveableTypeDefiner
    {
        internal static readonly HashSet<Type> Defined = new();
        protected SaveableTypeDefiner(int saveBaseId) { }
        protected internal virtual void DefineContainerDefinitions() { }
        protected void ConstructContainerDefinition(Type type) => Defined.Add(type);
    }
}

namespace TaleWorlds.Core
{
    public abstract class GameType { }
    public interface IGameStarter { }
    public class BasicCharacterObject { }
    public class SkillObject { }
    public static class DefaultSkills { public static SkillObject Trade { get; } = new(); }
    public class Game(GameType gameType) { public GameType GameType => gameType; }
    public record struct EquipmentElement(ItemObject Item);

    public class ItemObject(string name, int value)
    {
        public string Name => name;
        public int Value => value;
    }

    public class InformationMessage(string information)
    {
        /// <summary>
        /// The colour is dropped here, whereas the game uses it to tint the message.
        /// </summary>
        public InformationMessage(string information, Color color) : this(information) { }
        public override string ToString() => information;
    }

    public static class InformationManager
    {
        /// <summary>
        /// Writes to the console, where the game shows the message in its on-screen message log.
        /// </summary>
        public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message);
        public static void AddQuickInformation(TextObject text, int priority, BasicCharacterObject character) =>
            Console.WriteLine(text);
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public class MenuCallbackArgs { }

    public record struct GameMenuOption(string Menu, string Text, int Index,
        Func<MenuCallbackArgs, bool> Condition, Action<MenuCallbackArgs> Consequence);
}

namespace TaleWorlds.CampaignSystem
{
    public class Campaign : GameType
    {
        public Campaign() { Current = this; }
        public static Campaign Current { get; private set; }
    }

    /// <summary>Listeners belong to the running campaign, so a new one starts with none.</summary>
    public class MbEvent<TAction> where TAction : Delegate
    {
        readonly ConditionalWeakTable<Campaign, List<TAction>> listeners = new();
        List<TAction> Listeners => listeners.GetOrCreateValue(Campaign.Current);
        public void AddNonSerializedListener(object owner, TAction action) => Listeners.Add(action);
        public void Invoke(params object[] args) => Listeners.ForEach(listener => listener.DynamicInvoke(args));
    }

    public static class CampaignEvents
    {
        public static MbEvent<Action<CampaignGameStarter>> OnNewGameCreatedEvent { get; } = new();
        public static MbEvent<Action<CampaignGameStarter>> OnSessionLaunchedEvent { get; } = new();
        public static MbEvent<Action<List<(ItemRosterElement, int)>, List<(ItemRosterElement, int)>>>
            PlayerInventoryExchangeEvent { get; } = new();
        public static MbEvent<Action> AfterDailyTickEvent { get; } = new();
    }

    public class CampaignGameStarter : IGameStarter
    {
        readonly List<GameMenuOption> options = new();
        public List<CampaignBehaviorBase> Behaviors { get; } = new();
        public void AddBehavior(CampaignBehaviorBase behavior) => Behaviors.Add(behavior);

        /// <summary>
        /// optionId and isLeave are ignored here, while the game keeps the id to identify the
        /// option and uses isLeave to mark it as a way out of the menu.
        /// </summary>
        public void AddGameMenuOption(string menuId, string optionId, string optionText,
            Func<MenuCallbackArgs, bool> condition, Action<MenuCallbackArgs> consequence, bool isLeave, int index) =>
            options.Add(new(menuId, optionText, index, condition, consequence));

        public IEnumerable<GameMenuOption> MenuOptions(string menuId) =>
            options.Where(option => option.Menu == menuId).OrderBy(option => option.Index);
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();
        public abstract void SyncData(IDataStore dataStore);
    }

    public interface IDataStore
    {
        void SyncData<T>(string key, ref T data);
    }

    /// <summary>Refuses to save a generic container that no SaveableTypeDefiner defined.</summary>
    public class DataStore : IDataStore
    {
        readonly Dictionary<string, object> values = new();
        public bool IsLoading { get; set; }

        public void SyncData<T>(string key, ref T data)
        {
            if (IsLoading)
                data = values.TryGetValue(key, out object value) ? (T)value : data;
            else if (typeof(T).IsGenericType && !SaveableTypeDefiner.Defined.Contains(typeof(T)))
                throw new InvalidOperationException(typeof(T) + " has no save definition");
            else
                values[key] = data;
        }
    }

    public class MobileParty { }

    public class Hero
    {
        readonly Dictionary<SkillObject, int> skills = new();
        public static Hero MainHero { get; set; }
        public int Gold { get; set; }
        public MobileParty PartyBelongedTo { get; }
        public int GetSkillValue(SkillObject skill) => skills.TryGetValue(skill, out int value) ? value : 0;
        public void SetSkillValue(SkillObject skill, int value) => skills[skill] = value;
    }

    public class Clan
    {
        public static Clan PlayerClan { get; set; }
        public Hero Leader { get; set; }
    }

    public class Settlement
    {
        public static Settlement CurrentSettlement { get; set; }
        public Clan OwnerClan { get; set; }
        public Town Town { get; } = new();
    }

    public class Town { public MarketData MarketData { get; } = new(); }

    public class MarketData
    {
        /// <summary>
        /// Always the item's base Value, whatever the party or direction. In the game the price
        /// follows the town's market and whether the item is bought or sold.
        /// </summary>
        public int GetPrice(EquipmentElement element, MobileParty party, bool isSelling) => element.Item.Value;
    }

    public record struct ItemRosterElement(EquipmentElement EquipmentElement, int Amount);

    public class ItemRoster : List<ItemRosterElement>
    {
        public void Add(ItemObject item, int amount) => Add(new(new(item), amount));
        public void RemoveAllItems() => Clear();
    }

    public static class InventoryManager
    {
        public static ItemRoster Stash { get; private set; }
        /// <summary>
        /// Only records the roster, where the game opens the inventory screen on it.
        /// </summary>
        public static void OpenScreenAsStash(ItemRoster stash) => Stash = stash;
    }
}
