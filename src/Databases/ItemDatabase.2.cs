using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using ZenleVia.Logging;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Database of items keyed by ItemID, plus name and ID maps built after load.
    /// </summary>
    public partial class ItemDatabase : Database<ItemDatabase, ItemID, ItemData, ItemDefinition>
    {
    }
}
