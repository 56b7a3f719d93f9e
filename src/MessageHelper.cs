/*
 * Wrappers over the game's InformationManager for showing text to the player. DisplayNotification
 * posts a quick-information notice tied to a character, and DisplayMessage adds a line to the
 * message log, optionally in a given color. Each overload takes either a plain string or a
 * TextObject.
 */
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace SettlementStash
{
    static class MessageHelper
    {
        internal static void DisplayNotification(string msg, BasicCharacterObject character)
        {
            // A plain string is wrapped in a new TextObject, so both notification overloads make
            // the same call.
            InformationManager.AddQuickInformation(new TextObject(msg), 0, character);
        }
        internal static void DisplayNotification(TextObject textObj, BasicCharacterObject character)
        {
            InformationManager.AddQuickInformation(textObj, 0, character);
        }
        internal static void DisplayMessage(string msg)
        {
            InformationManager.DisplayMessage(new InformationMessage(msg));
        }
        internal static void DisplayMessage(TextObject textObj)
        {
            // The log message takes a string, so the TextObject is converted with ToString first.
            InformationManager.DisplayMessage(new InformationMessage(textObj.ToString()));
        }
        internal static void DisplayMessage(string msg, Color color)
        {
            InformationManager.DisplayMessage(new InformationMessage(msg, color));
        }
        internal static void DisplayMessage(TextObject textObj, Color color)
        {
            InformationManager.DisplayMessage(new InformationMessage(textObj.ToString(), color));
        }
    }
}
