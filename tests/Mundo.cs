/*
 * Base for the integration tests, which xUnit builds once per test. The constructor captures
 * console output into Saida. Iniciar starts the world with the plug-in rooted in a fresh temporary
 * folder, and the helpers place pieces, find animals and run console commands. Dispose resets the
 * engine, restores the console and removes the folder.
 */
using System;
using System.IO;
using System.Linq;
using Montarias;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Montarias.Tests;

/// <summary>Starts the world with the plug-in in a folder of its own, as the example does, and keeps what it prints.</summary>
public abstract class Mundo : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this keeps the real writer before
    /// SetOut replaces it.
    /// </summary>
    private readonly TextWriter _saidaAntes = System.Console.Out;
    protected readonly StringWriter Saida = new StringWriter();
    protected readonly string Pasta = Directory.CreateTempSubdirectory("montarias").FullName;

    protected Mundo()
    {
        System.Console.SetOut(Saida);
    }

    protected void Iniciar(string config = null)
    {
        // An optional config is written to the plug-in's config path before the world starts, so
        // the plug-in reads it at load.
        if (config != null)
        {
            Directory.CreateDirectory(Path.Combine(Pasta, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(Pasta, "BepInEx", "config", Plugin.Guid + ".cfg"), config);
        }
        GameHost.StartWorld<Plugin>(Pasta);
    }

    protected static Player Jogador => Player.m_localPlayer;

    /// <summary>Builds the Hammer's piece that many metres in front of the player.</summary>
    protected static GameObject Colocar(string nome, float metros)
    {
        // Single throws unless exactly one Hammer piece has this name.
        GameObject prefab = PecasDoMartelo().Single(p => p.name == nome);
        Transform t = Jogador.transform;
        return Object.Instantiate(prefab, t.position + t.forward * metros, t.rotation);
    }

    protected static GameObject[] PecasDoMartelo() =>
        ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.ToArray();

    protected static Character[] Animais(string prefab) =>
        Character.GetAllCharacters().Where(c => Utils.GetPrefabName(c.gameObject) == prefab).ToArray();

    protected static void Console(string linha) => global::Console.instance.TryRunCommand(linha);

    public void Dispose()
    {
        // The engine is reset first, so the next test starts a fresh world.
        EngineHost.Reset();
        System.Console.SetOut(_saidaAntes);
        try
        {
            // A folder that can't be deleted is left behind rather than failing the test.
            Directory.Delete(Pasta, true);
        }
        catch (IOException)
        {
        }
    }
}
