/*
 * Supplies lazily evaluated name lists for autocompletion: every item's internal name from the
 * item database, and every player's username from the player manager.
 */
using System.Collections.Generic;
using ZenleVia.PlanetFactory.Databases;

namespace ZenleVia.PlanetFactory
{
    public static class AutoCompleteHelpers
    {
        public static IEnumerable<string> InternalItemNameAutoComplete()
        {
            foreach (ItemData item in ItemDatabase.Instance.AllData)
            {
                yield return item.InternalItemName;
            }
        }

        public static IEnumerable<string> PlayerNamesAutoComplete()
        {
            if (PlayerManager.Instance == null)
            {
                // With no player manager the sequence holds a single null entry rather than being
                // empty.
                yield return null;
                yield break;
            }

            foreach (PlayerInfo pi in PlayerManager.Instance.GetAllPlayerInfo())
            {
                yield return pi.Username.ToString();
            }
        }
    }
}
