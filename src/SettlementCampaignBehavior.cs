/*
 * Gives each player-owned town or castle a stash inventory opened from its menu, keeping one item
 * roster per settlement in a saved dictionary. Opening a stash records the hero's Trade skill and
 * sets a flag, and the next inventory exchange puts that skill back. After each day, stashes in
 * settlements the player clan does not own are sold to the owner clan's leader and emptied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;
using TaleWorlds.MountAndBlade;

using static SettlementStash.MessageHelper;

namespace SettlementStash
{
    class SettlementCampaignBehavior : CampaignBehaviorBase
    {
        [SaveableField(1)]
        Dictionary<Settlement, ItemRoster> stashRosters = new Dictionary<Settlement, ItemRoster>();

        internal static SettlementCampaignBehavior Instance;

        /// <summary>
        /// Static, so every instance shares it; the stash consequence sets it and the next exchange
        /// event clears it.
        /// </summary>
        static bool noTradeForYou;
        internal int startingTradeSkill;

        internal SettlementCampaignBehavior()
        {
            Instance = this;
        }
        public override void RegisterEvents()
        {
            CampaignEvents.OnNewGameCreatedEvent.AddNonSerializedListener(this, AddGameMenus);

            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, AddGameMenus);

            CampaignEvents.PlayerInventoryExchangeEvent.AddNonSerializedListener(this,
                (List<(ItemRosterElement, int)> listA, List<(ItemRosterElement, int)> listB) =>
                {
                    if (!noTradeForYou)
                        return;

                    noTradeForYou = false;

                    // Any Trade skill change from moving items in the stash screen is undone.
                    Hero.MainHero.SetSkillValue(DefaultSkills.Trade, startingTradeSkill);
                }
            );

            CampaignEvents.AfterDailyTickEvent.AddNonSerializedListener(this, () => { 
                // The loop indexes into the dictionary, and entries are emptied rather than
                // removed, so the count does not change while it runs.
                for (int i = stashRosters.Count-1; i > -1; i--)
                {
                    KeyValuePair<Settlement, ItemRoster> stashRoster = stashRosters.ElementAt(i);
                    Settlement settlement = stashRoster.Key;
                    Clan clan = settlement.OwnerClan;
                    if (clan == Clan.PlayerClan)
                        continue;
                    ItemRoster items = stashRoster.Value;
                    Hero clanLeader = clan.Leader;
                    if (clanLeader != null)
                    {
                        int totalPrice = 0;
                        foreach (ItemRosterElement item in items)
                            totalPrice += settlement.Town.MarketData.GetPrice(item.EquipmentElement, clanLeader.PartyBelongedTo, true) * item.Amount;
                        clanLeader.Gold += totalPrice;
                    }
                    // This also runs when the clan has no leader, so those items are cleared
                    // without anyone being paid.
                    stashRoster.Value.RemoveAllItems();
                }
            }
            );
        }

        public override void SyncData(IDataStore dataStore)
        {
            // A failed sync leaves the field as it was and tells the player why.
            try
            {
                dataStore.SyncData("stashRosters", ref stashRosters);
            }
            catch (Exception ex)
            { DisplayMessage("Stash sync failed: " + ex.Message); }
        }

        /// <summary>
        /// Runs for new games and for launched sessions, and the town and castle menus share one
        /// condition and one consequence.
        /// </summary>
        protected void AddGameMenus(CampaignGameStarter campaignGameSystemStarter)
        {
            campaignGameSystemStarter.AddGameMenuOption("town", "town_stash",
                    "Open Inventory",
                    TownMenuStashOnCondition,
                    TownMenuStashOnConsequence, false, 8);

            campaignGameSystemStarter.AddGameMenuOption("castle", "castle_stash",
                    "Open Inventory",
                    TownMenuStashOnCondition,
                    TownMenuStashOnConsequence, false, 4);
        }

        static bool TownMenuStashOnCondition(MenuCallbackArgs args)
        {
            // The option appears only while the player clan owns the current settlement.
            return Settlement.CurrentSettlement.OwnerClan == Clan.PlayerClan;
        }

        void TownMenuStashOnConsequence(MenuCallbackArgs args)
        {
            Settlement settlement = Settlement.CurrentSettlement;
            ItemRoster stash;
            // A settlement's roster is created the first time its stash is opened.
            if (!stashRosters.TryGetValue(settlement, out stash))
            {
                stash = new ItemRoster();
                stashRosters.Add(settlement, stash);
            }

            // The flag and skill are set before the screen opens, so the exchange listener can
            // restore the skill afterwards.
            noTradeForYou = true;
            startingTradeSkill = Hero.MainHero.GetSkillValue(DefaultSkills.Trade);
            InventoryManager.OpenScreenAsStash(stash);
        }
    }
}
