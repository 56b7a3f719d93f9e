/*
 * Module entry point that attaches the stash behavior when a campaign game starts; other game
 * types get no behavior.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Localization;
using TaleWorlds.Core;
using TaleWorlds.SaveSystem;
using TaleWorlds.MountAndBlade;


namespace SettlementStash
{
    public class MySubModule : MBSubModuleBase
    {
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            if (game.GameType is Campaign)
            {
                // The cast assumes campaign games start with a CampaignGameStarter.
                CampaignGameStarter gameInitializer = (CampaignGameStarter)gameStarterObject;
                gameInitializer.AddBehavior(new SettlementCampaignBehavior());
            }
        }
    }
}
