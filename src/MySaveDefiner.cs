/*
 * Registers the settlement-to-roster dictionary type with the save system so the behavior's stash
 * field can be saved and loaded.
 */
using System.Collections.Generic;
using TaleWorlds.SaveSystem;
using TaleWorlds.CampaignSystem;

namespace SettlementStash
{
    public class MySaveDefiner : SaveableTypeDefiner
    {
        public MySaveDefiner() : base(-715431557) { }

        protected override void DefineContainerDefinitions()
        {
            ConstructContainerDefinition(typeof(Dictionary<Settlement, ItemRoster>));
        }
    }
}
