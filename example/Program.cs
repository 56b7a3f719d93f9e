// Does the game host's part on the stand-in in stubs/: loads the mod through its SubModule.xml and
// drives each job. Arguments: the goods to move into a town's stash, each NAME:PRICE:COUNT.
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.SaveSystem;

namespace SettlementStash.Example;

public static class Host
{
    /// <summary>
    /// Reads the SubModule.xml beside the running program, which must hold exactly one SubModule
    /// element, since Single throws on none or several. It loads the assembly named by its DLLName
    /// value and creates the type named by SubModuleClassType, which needs a public parameterless
    /// constructor.
    /// </summary>
    public static MBSubModuleBase LoadModule()
    {
        string folder = AppContext.BaseDirectory;
        XElement subModule = XDocument.Load(folder + "SubModule.xml").Descendants("SubModule").Single();
        string Value(string name) => subModule.Element(name).Attribute("value").Value;
        Assembly mod = Assembly.LoadFrom(folder + Value("DLLName"));
        // Every SaveableTypeDefiner in the mod runs before any game starts. In the stub this fills
        // SaveableTypeDefiner.Defined, and without it DataStore.SyncData throws when saving a
        // generic container.
        foreach (Type type in mod.GetTypes().Where(type => type.IsSubclassOf(typeof(SaveableTypeDefiner))))
            ((SaveableTypeDefiner)Activator.CreateInstance(type)).DefineContainerDefinitions();
        return (MBSubModuleBase)Activator.CreateInstance(mod.GetType(Value("SubModuleClassType")));
    }

    /// <summary>Starts a new campaign, or with a save a loaded one.</summary>
    public static CampaignGameStarter StartCampaign(MBSubModuleBase module, DataStore save = null)
    {
        // new Campaign() replaces Campaign.Current, so in the stub every MbEvent starts this game
        // with no listeners, and listeners from an earlier game never fire.
        CampaignGameStarter starter = new();
        module.OnGameStart(new Game(new Campaign()), starter);
        foreach (CampaignBehaviorBase behavior in starter.Behaviors)
        {
            behavior.RegisterEvents();
            if (save != null)
                behavior.SyncData(save);
        }
        (save == null ? CampaignEvents.OnNewGameCreatedEvent : CampaignEvents.OnSessionLaunchedEvent).Invoke(starter);
        return starter;
    }

    /// <summary>
    /// Every behavior writes into a fresh store. IsLoading is then turned on, so StartCampaign's
    /// SyncData calls read those values back instead of writing.
    /// </summary>
    public static DataStore Save(CampaignGameStarter starter)
    {
        DataStore save = new();
        starter.Behaviors.ForEach(behavior => behavior.SyncData(save));
        save.IsLoading = true;
        return save;
    }

    public static IEnumerable<GameMenuOption> ShownOptions(CampaignGameStarter starter, string menuId) =>
        starter.MenuOptions(menuId).Where(option => option.Condition(new MenuCallbackArgs()));

    /// <summary>
    /// Single throws when the mod's condition hides "Open Inventory" or adds it twice. The roster
    /// returned is whatever the option's consequence passed to InventoryManager.OpenScreenAsStash.
    /// </summary>
    public static ItemRoster OpenStash(CampaignGameStarter starter, Settlement settlement, string menuId = "town")
    {
        Settlement.CurrentSettlement = settlement;
        ShownOptions(starter, menuId).Single(option => option.Text == "Open Inventory").Consequence(new MenuCallbackArgs());
        return InventoryManager.Stash;
    }

    static void Main(string[] args)
    {
        MBSubModuleBase module = LoadModule();
        Clan.PlayerClan = new Clan();
        Hero hero = Hero.MainHero = new Hero();
        hero.SetSkillValue(DefaultSkills.Trade, 50);
        Settlement town = new() { OwnerClan = Clan.PlayerClan };
        Clan rival = new() { Leader = new Hero { Gold = 1000 } };
        CampaignGameStarter starter = StartCampaign(module);
        string Show(IEnumerable<object> items) => items.Any() ? string.Join(", ", items) : "nothing";
        string Menu() => Show(ShownOptions(starter, "town").Select(option => option.Text));
        Settlement.CurrentSettlement = town;
        Console.WriteLine($"Loaded {module}; town menu: {Menu()}");

        ItemRoster stash = OpenStash(starter, town);
        string Stash() => Show(stash.Select(item => $"{item.Amount} {item.EquipmentElement.Item.Name}"));
        // "Grain:10:3" gives an item Grain worth 10 with amount 3. A part missing throws
        // IndexOutOfRangeException, and a non-number throws FormatException.
        foreach (string[] good in args.Select(arg => arg.Split(':')))
            stash.Add(new ItemObject(good[0], int.Parse(good[1])), int.Parse(good[2]));
        // The skill rises by the number of roster entries, not their amounts; two arguments give
        // 52. The next line prints this value, and the exchange event shows what the mod does with
        // it.
        hero.SetSkillValue(DefaultSkills.Trade, 50 + stash.Count);
        Console.Write($"Stored {Stash()}; trade skill 50 -> {hero.GetSkillValue(DefaultSkills.Trade)}");
        CampaignEvents.PlayerInventoryExchangeEvent.Invoke(null, null);
        Console.WriteLine($", after the exchange {hero.GetSkillValue(DefaultSkills.Trade)}");

        stash = OpenStash(starter = StartCampaign(module, Save(starter)), town);
        Console.WriteLine($"Saved and loaded; stash: {Stash()}");
        // With Grain:10:3 and Sword:200:1, the tests' own case, the day's tick should pay the
        // rival's leader 230, leaving 1230.
        town.OwnerClan = rival;
        CampaignEvents.AfterDailyTickEvent.Invoke();
        Console.WriteLine($"Town lost, a day on: leader's gold 1000 -> {rival.Leader.Gold}, stash: {Stash()}, town menu: {Menu()}");
    }
}
