using global::Jotunn.Configs;
using global::Jotunn.Entities;
using global::Jotunn.Managers;

namespace Montarias;

/// <summary>
/// The cart parts made at the cart bench (wheels, beds and shafts), which the three carts require. Each is a copy of
/// a game item with its own name, crafted from Wood and BronzeNails as the bench itself is built.
/// </summary>
internal static class Pecas
{
    public const string Roda = "MV_RodaCarroca";

    public const string Cacamba = "MV_CacambaCarroca";

    public const string Varais = "MV_VaraisCarroca";

    private const string ItemBase = "Wood";

    public static void Registrar()
    {
        Adicionar(Roda, "Roda de carroça", "Roda de madeira com aro de bronze, para carroças.", 5, 2);
        Adicionar(Cacamba, "Caçamba de carroça", "O corpo de carga de uma carroça.", 20, 4);
        Adicionar(Varais, "Varais de carroça", "Par de varais para atrelar um animal à carroça.", 8, 2);
    }

    private static void Adicionar(string nome, string titulo, string descricao, int madeira, int pregos)
    {
        var config = new ItemConfig
        {
            Name = titulo,
            Description = descricao,
            CraftingStation = Bancada.Nome,
            Requirements = new RequirementConfig[2]
            {
                new RequirementConfig("Wood", madeira, 0, true),
                new RequirementConfig("BronzeNails", pregos, 0, true)
            }
        };
        ItemManager.Instance.AddItem(new CustomItem(nome, ItemBase, config));
    }
}
