// Stand-in for Jotunn, the modding library: cloned prefabs kept out of the world, custom pieces, items, recipes and
// console commands. Item and crafting-station names resolve when the world starts, as the library does when the
// item database loads; a name it cannot resolve is an error in its log.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        public string Item { get; set; }
        public int Amount { get; set; }
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }

        internal Piece.Requirement Resolver(string dono)
        {
            ItemDrop item = ObjectDB.instance.GetItemPrefab(Item)?.GetComponent<ItemDrop>();
            if (item == null) Managers.PrefabManager.Log.LogError($"{dono}: item {Item} not found");
            return new Piece.Requirement { m_resItem = item, m_amount = Amount, m_amountPerLevel = AmountPerLevel, m_recover = Recover };
        }

        internal static CraftingStation Estacao(string nome, string dono)
        {
            if (string.IsNullOrEmpty(nome)) return null;
            CraftingStation estacao = Managers.PrefabManager.Cache.GetPrefab<GameObject>(nome)?.GetComponent<CraftingStation>();
            if (estacao == null) Managers.PrefabManager.Log.LogError($"{dono}: crafting station {nome} not found");
            return estacao;
        }
    }

    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Sprite Icon { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public string CraftingStation { get; set; }
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }

    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string CraftingStation { get; set; }
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }
}

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        internal readonly PieceConfig Config;

        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Config = pieceConfig;
            Piece = piecePrefab.GetComponent<Piece>() ?? piecePrefab.AddComponent<Piece>();
            Piece.m_name = pieceConfig.Name;
            Piece.m_description = pieceConfig.Description;
            Piece.m_icon = pieceConfig.Icon;
            // A category that is not one of the game's enum values leaves the prefab's own
            // category here; Jotunn makes a new custom category for such a name.
            if (Enum.TryParse(pieceConfig.Category, out Piece.PieceCategory categoria)) Piece.m_category = categoria;
        }

        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
    }

    public class CustomItem
    {
        internal readonly ItemConfig Config;

        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            Config = itemConfig;
            ItemPrefab = Managers.PrefabManager.Instance.CreateClonedPrefab(name, basePrefabName);
            ItemDrop = ItemPrefab?.GetComponent<ItemDrop>();
            if (ItemDrop == null) return;
            ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            ItemDrop.m_itemData.m_shared.m_description = itemConfig.Description;
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
    }

    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public virtual bool IsCheat => false;
        public abstract void Run(string[] args);
        public virtual List<string> CommandOptionList() => new List<string>();
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        internal static readonly ManualLogSource Log = new ManualLogSource("Jotunn");

        public static PrefabManager Instance { get; private set; } = new PrefabManager();

        /// <summary>Raised once the game's prefabs exist, when the world starts.</summary>
        public static event Action OnVanillaPrefabsAvailable;

        private GameObject recipiente;

        /// <summary>Copies a prefab of the game; the copy is kept out of the world, under an inactive container.</summary>
        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject fonte = Cache.GetPrefab<GameObject>(baseName);
            if (fonte == null)
            {
                Log.LogError($"Prefab {baseName} not found; {name} was not cloned");
                return null;
            }
            if (recipiente == null)
            {
                recipiente = new GameObject("_JotunnPrefabContainer");
                recipiente.SetActive(false);
            }
            GameObject clone = Object.Instantiate(fonte, recipiente.transform, false);
            clone.name = name;
            return clone;
        }

        internal static void Reiniciar()
        {
            Instance = new PrefabManager();
            OnVanillaPrefabsAvailable = null;
        }

        internal static void AvisarPrefabsProntos() => OnVanillaPrefabsAvailable?.Invoke();

        public static class Cache
        {
            /// <summary>The first live object of that type and name.</summary>
            public static T GetPrefab<T>(string name) where T : Object =>
                Object.Todos.OfType<T>().FirstOrDefault(o => o && o.name == name);
        }
    }

    public class PieceManager
    {
        private readonly List<CustomPiece> pecas = new List<CustomPiece>();

        public static PieceManager Instance { get; private set; } = new PieceManager();

        public bool AddPiece(CustomPiece customPiece)
        {
            // This stub accepts every piece, duplicates included; Jotunn's AddPiece returns false
            // and logs a warning for a piece that was already added or is not valid.
            pecas.Add(customPiece);
            return true;
        }

        internal static void Reiniciar() => Instance = new PieceManager();

        /// <summary>Puts each piece into its table, with its station and requirements found by name.</summary>
        internal void Resolver()
        {
            foreach (CustomPiece c in pecas)
            {
                string dono = c.PiecePrefab.name;
                c.Piece.m_craftingStation = RequirementConfig.Estacao(c.Config.CraftingStation, dono);
                c.Piece.m_resources = c.Config.Requirements.Select(r => r.Resolver(dono)).ToArray();
                ZNetScene.instance.m_prefabs.Add(c.PiecePrefab);
                PieceTable tabela = ObjectDB.instance.GetItemPrefab(c.Config.PieceTable)?.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces;
                if (tabela == null) PrefabManager.Log.LogError($"{dono}: piece table {c.Config.PieceTable} not found");
                else tabela.m_pieces.Add(c.PiecePrefab);
            }
        }
    }

    public class ItemManager
    {
        private readonly List<CustomItem> itens = new List<CustomItem>();

        public static ItemManager Instance { get; private set; } = new ItemManager();

        public bool AddItem(CustomItem customItem)
        {
            // Only a failed clone is refused here; Jotunn also returns false with a warning for an
            // item that was already added.
            if (customItem.ItemDrop == null) return false;
            itens.Add(customItem);
            return true;
        }

        internal static void Reiniciar() => Instance = new ItemManager();

        /// <summary>Adds the items to the item database, then their recipes, with stations and requirements found by name.</summary>
        internal void Resolver()
        {
            foreach (CustomItem c in itens)
            {
                ObjectDB.instance.m_items.Add(c.ItemPrefab);
                ZNetScene.instance.m_prefabs.Add(c.ItemPrefab);
            }
            foreach (CustomItem c in itens.Where(i => i.Config.Requirements.Length > 0))
            {
                string dono = c.ItemPrefab.name;
                ObjectDB.instance.m_recipes.Add(new Recipe
                {
                    name = "Recipe_" + dono,
                    m_item = c.ItemDrop,
                    m_craftingStation = RequirementConfig.Estacao(c.Config.CraftingStation, dono),
                    m_resources = c.Config.Requirements.Select(r => r.Resolver(dono)).ToArray(),
                });
            }
        }
    }

    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        /// <summary>Adds the command to the game's console under its name.</summary>
        public void AddConsoleCommand(ConsoleCommand cmd) => global::Console.Comandos[cmd.Name] = (cmd.IsCheat, cmd.Run);
    }
}
