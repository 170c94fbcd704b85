using System;
using System.IO;
using BepInEx;
using BepInEx.Logging;
using Jotunn.Managers;
using UnityEngine;

namespace Montarias;

/// <summary>
/// The plug-in's start: binds the settings, loads the bundle, adds the console command, and registers the animals,
/// the bench, the cart parts and the carts once the game's prefabs are available.
/// </summary>
[BepInPlugin(Guid, "Montarias e Carrocas", "0.1.0")]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "mv.montariasecarrocas";

    /// <summary>The bundle file, beside the plug-in's assembly.</summary>
    public const string ArquivoBundle = "montariasecarrocas";

    internal static ManualLogSource Log = null!;

    internal static AssetBundle? Bundle;

    private void Awake()
    {
        Log = Logger;
        string pasta = Path.GetDirectoryName(typeof(Plugin).Assembly.Location) ?? "";
        Bundle = AssetBundle.LoadFromFile(Path.Combine(pasta, ArquivoBundle));
        if (Bundle == null)
        {
            Log.LogError("Bundle " + ArquivoBundle + " nao encontrado em " + pasta);
        }
        Capturas.Configurar(Config, gameObject);
        CommandManager.Instance.AddConsoleCommand(new ComandoDomado());
        PrefabManager.OnVanillaPrefabsAvailable += Registrar;
        Log.LogInfo("Montarias e Carrocas carregado");
    }

    /// <summary>Runs once; a failing part is logged and the others still register.</summary>
    private static void Registrar()
    {
        PrefabManager.OnVanillaPrefabsAvailable -= Registrar;
        Registrar("Animais", Animais.Registrar);
        Registrar("Bancada", Bancada.Registrar);
        Registrar("Pecas", Pecas.Registrar);
        Registrar("Carrocas", Carrocas.Registrar);
        Registrar("CarrocaLox", CarrocaLox.Registrar);
        Registrar("CarrocaLobo", CarrocaLobo.Registrar);
    }

    private static void Registrar(string nome, Action registrar)
    {
        try
        {
            registrar();
            Log.LogInfo(nome + ": Registrar concluido");
        }
        catch (Exception e)
        {
            Log.LogError(nome + ": Registrar falhou: " + e);
        }
    }

    /// <summary>The icon of that name in the bundle, or null.</summary>
    internal static Sprite? Icone(string nome) => Bundle != null ? Bundle.LoadAsset<Sprite>(nome) : null;
}
