/*
 * Drives the mod through Host against the stub game: loading, menu options, per-settlement
 * stashes, the trade-skill reset, selling off lost settlements' stashes, and saving. The
 * constructor starts a fresh campaign for each test. Because that campaign replaces
 * Campaign.Current, listeners left by earlier tests stay silent, while the static PlayerClan and
 * MainHero are set anew.
 */
using SettlementStash.Example;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace SettlementStash.Tests;

public class JobTests
{
    /// <summary>
    /// A game type other than Campaign, to show the module adds no behavior outside a campaign.
    /// </summary>
    class CustomBattle : GameType { }

    readonly MBSubModuleBase module = Host.LoadModule();
    readonly Settlement town = new(), castle = new();
    readonly CampaignGameStarter starter;

    public JobTests()
    {
        Clan.PlayerClan = new Clan();
        Hero.MainHero = new Hero();
        town.OwnerClan = castle.OwnerClan = Clan.PlayerClan;
        starter = Host.StartCampaign(module);
    }

    [Fact]
    public void LoadsThroughSubModuleXmlAndRegistersOnlyInACampaign()
    {
        Assert.Equal("SettlementCampaignBehavior", Assert.Single(starter.Behaviors).GetType().Name);
        CampaignGameStarter other = new();
        module.OnGameStart(new Game(new CustomBattle()), other);
        Assert.Empty(other.Behaviors);
    }

    [Fact]
    public void MenuOptionsComeOnNewAndLoadedGamesAndShowOnlyInPlayerSettlements()
    {
        foreach (CampaignGameStarter game in new[] { starter, Host.StartCampaign(module, Host.Save(starter)) })
        {
            // The same indexes must appear both on the new game and on one loaded from its save,
            // so options are added on both start events.
            Assert.Equal(8, Assert.Single(game.MenuOptions("town"), option => option.Text == "Open Inventory").Index);
            Assert.Equal(4, Assert.Single(game.MenuOptions("castle"), option => option.Text == "Open Inventory").Index);
        }
        Settlement.CurrentSettlement = town;
        town.OwnerClan = new Clan();
        Assert.Empty(Host.ShownOptions(starter, "town"));
    }

    [Fact]
    public void EachSettlementKeepsItsOwnStash()
    {
        ItemRoster stash = Host.OpenStash(starter, town);
        Assert.Same(stash, Host.OpenStash(starter, town));
        Assert.NotSame(stash, Host.OpenStash(starter, castle, "castle"));
    }

    [Fact]
    public void OnlyTheStashExchangeResetsTheTradeSkill()
    {
        Hero.MainHero.SetSkillValue(DefaultSkills.Trade, 40);
        Host.OpenStash(starter, town);
        // The first exchange after opening the stash restores 40, the value when it opened. The
        // second, with no new opening, leaves 45.
        foreach (int expected in new[] { 40, 45 })
        {
            Hero.MainHero.SetSkillValue(DefaultSkills.Trade, 45);
            CampaignEvents.PlayerInventoryExchangeEvent.Invoke(null, null);
            Assert.Equal(expected, Hero.MainHero.GetSkillValue(DefaultSkills.Trade));
        }
    }

    [Fact]
    public void LostSettlementsSellTheirStashesToTheNewLeaderOrToNobody()
    {
        Settlement kept = new() { OwnerClan = Clan.PlayerClan };
        ItemRoster paid = Host.OpenStash(starter, town), unpaid = Host.OpenStash(starter, castle, "castle");
        foreach (ItemRoster stash in new[] { paid, unpaid, Host.OpenStash(starter, kept) })
            stash.Add(new ItemObject("Grain", 10), 3);
        paid.Add(new ItemObject("Sword", 200), 1);
        town.OwnerClan = new Clan { Leader = new Hero { Gold = 1000 } };
        castle.OwnerClan = new Clan();
        CampaignEvents.AfterDailyTickEvent.Invoke();
        // 1000 + 3 × 10 grain + 200 for the sword. The castle's new clan has no leader, so its
        // stash empties unpaid, while the kept settlement's single entry stays.
        Assert.Equal(1230, town.OwnerClan.Leader.Gold);
        Assert.Empty(paid);
        Assert.Empty(unpaid);
        Assert.Single(Host.OpenStash(starter, kept));
        town.OwnerClan = Clan.PlayerClan;
        // Retaking the town gives back the same roster object, now empty.
        Assert.Same(paid, Host.OpenStash(starter, town));
    }

    [Fact]
    public void StashesOutliveASave()
    {
        Host.OpenStash(starter, town).Add(new ItemObject("Sword", 200), 1);
        CampaignGameStarter loaded = Host.StartCampaign(module, Host.Save(starter));
        Assert.Equal("Sword", Assert.Single(Host.OpenStash(loaded, town)).EquipmentElement.Item.Name);
    }
}
