/*
 * Console cheat command that spawns tamed creatures in front of the local player. Run checks for
 * an argument and a loaded world, looks up a network prefab by name without regard to case, and
 * refuses prefabs without Tameable. It then instantiates each creature along the player's forward
 * line and tames everything within 1.5 m of it.
 */
namespace Montarias;

using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;

// Comando de teste: cria animais já domados (Tameable.TameAllInArea) na frente do jogador.
internal class ComandoDomado : ConsoleCommand
{
    private static readonly string[] Sugestoes = { "Lox", "Boar", "Wolf", "Hen", "Asksvin" };
    public override string Name => "mv_domado";
    public override string Help =>
        "Cria um animal ja domado na sua frente. Uso: mv_domado Lox [quantidade]  (Lox, Boar, Wolf)";
    public override bool IsCheat => true;

    /// <summary>
    /// Only completion suggestions; Run accepts any prefab name.
    /// </summary>
    public override List<string> CommandOptionList() => Sugestoes.ToList();

    public override void Run(string[] args)
    {
        Plugin.Log.LogInfo($"mv_domado chamado com: {string.Join(" ", args)}");
        if (args.Length < 1)
        {
            Console.instance.Print(Help);
            return;
        }
        Player player = Player.m_localPlayer;
        if (player == null || ZNetScene.instance == null)
        {
            Console.instance.Print("Entre em um mundo primeiro.");
            return;
        }
        GameObject prefab = ZNetScene.instance.m_prefabs.ToList()
            .FirstOrDefault(p => p != null && string.Equals(p.name, args[0], System.StringComparison.OrdinalIgnoreCase));
        if (prefab == null)
        {
            Console.instance.Print($"Animal nao encontrado: {args[0]}. Tente: {string.Join(", ", Sugestoes)}");
            return;
        }
        if (prefab.GetComponent<Tameable>() == null)
        {
            Console.instance.Print($"{prefab.name} nao e domavel (ainda). O mod vai liberar o cervo mais adiante.");
            return;
        }
        // A missing or unparsable count gives 1; other values are clamped, so "20" gives 10 and
        // "0" gives 1.
        int quantidade = args.Length > 1 && int.TryParse(args[1], out int q) ? Mathf.Clamp(q, 1, 10) : 1;
        for (int i = 0; i < quantidade; i++)
        {
            // Spawns at 5, 8, 11 … m ahead and 0.5 m up; with 3 m spacing, each 1.5 m taming
            // radius falls short of the next spawn point.
            Vector3 pos = player.transform.position + player.transform.forward * (5f + 3f * i) + Vector3.up * 0.5f;
            Tameable.TameAllInArea(UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity).transform.position, 1.5f);
        }
        Console.instance.Print($"{quantidade}x {prefab.name} domado(s) criado(s).");
        Plugin.Log.LogInfo($"mv_domado: {quantidade}x {prefab.name} criado(s) e domado(s)");
    }
}
