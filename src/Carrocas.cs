/*
 * Registers the boar cart: an unchanged clone of the game's Cart whose existing AttachPoint and
 * line anchors are handed to CarrocaAtrelavel for hitching to Boar. The method also adds the
 * diagnostic component and a Hammer piece that uses the same cart parts as the lox cart.
 */
namespace Montarias;

using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

internal static class Carrocas
{
    public static void Registrar()
    {
        // --- Cart original, atrelável a um javali ---
        GameObject carroca = Jotunn.Managers.PrefabManager.Instance.CreateClonedPrefab("MV_Carroca_Javali", "Cart");
        // Without AttachPoint the piece is still registered, only without hitching.
        Transform attachCarroca = carroca.transform.Find("AttachPoint");
        if (attachCarroca != null)
        {
            // Both entries share this size and sit mirrored at x ±0.6, 0.6 up and 1.9 forward in
            // cart space.
            var pontoDaEngate = new Vector3(0.3f, 0.3f, 0.8f);
            CarrocaAtrelavel.Configurar(
                carroca, attachCarroca, new[] { "Boar" }, "javali",
                0f, 5f, 0.55f, float.NaN, 4f,
                carroca.transform.Find("LineAttach0"), carroca.transform.Find("LineAttach1"),
                0.45f,
                new (Vector3 posicao, Vector3 escala)[]
                {
                    (new Vector3(0.6f, 0.6f, 1.9f), pontoDaEngate),
                    (new Vector3(-0.6f, 0.6f, 1.9f), pontoDaEngate),
                });
        }
        else
        {
            Plugin.Log.LogWarning("AttachPoint da Cart nao encontrado; a carroca do javali fica sem engate.");
        }
        carroca.AddComponent<DiagCarroca>();
        var pieceCarroca = new PieceConfig
        {
            Name = "Carroça (javali)",
            Description = "A carroça original do jogo, montada com peças da Bancada de Carroças. Pode ser puxada por jogadores ou por um javali domado: use (E) nas alças com o javali por perto.",
            PieceTable = "Hammer",
            Category = "Misc",
            CraftingStation = "MV_Bancada_Carroca",
            Requirements = new[]
            {
                new RequirementConfig("MV_RodaCarroca", 2, 0, true),
                new RequirementConfig("MV_CacambaCarroca", 1, 0, true),
                new RequirementConfig("MV_VaraisCarroca", 1, 0, true),
            },
        };
        Jotunn.Managers.PieceManager.Instance.AddPiece(new CustomPiece(carroca, true, pieceCarroca));
    }
}
