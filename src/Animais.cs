using global::Jotunn.Managers;
using UnityEngine;

namespace Montarias;

internal static class Animais
{
    public static void Registrar()
    {
        string[] array = new string[2] { "Lox", "Boar" };
        foreach (string text in array)
        {
            GameObject prefab = PrefabManager.Cache.GetPrefab<GameObject>(text);
            Tameable val = (((Object)(object)prefab != (Object)null) ? prefab.GetComponent<Tameable>() : null);
            if ((Object)(object)val == (Object)null)
            {
                Plugin.Log.LogWarning((object)(text + ": Tameable nao encontrado; nao vai seguir."));
                continue;
            }
            // Setting this on the cached prefab lets every tamed animal of the species spawned
            // afterwards follow a player on command.
            val.m_commandable = true;
            Plugin.Log.LogInfo((object)(text + ": agora pode seguir o jogador (m_commandable = true)"));
        }
    }
}
