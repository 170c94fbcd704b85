/*
 * Sets m_commandable on the Tameable of the cached Lox and Boar prefabs, warning and skipping a
 * species whose prefab or Tameable is missing.
 */
using global::Jotunn.Managers;
using UnityEngine;

namespace Montarias;

internal static class Animais
{
    public static void Registrar()
    {
        foreach (string especie in new[] { "Lox", "Boar" })
        {
            GameObject prefab = PrefabManager.Cache.GetPrefab<GameObject>(especie);
            // A missing prefab also gives null here, so one check covers both cases.
            Tameable tameable = prefab != null ? prefab.GetComponent<Tameable>() : null;
            if (tameable == null)
            {
                Plugin.Log.LogWarning(especie + ": Tameable nao encontrado; nao vai seguir.");
                continue;
            }
            tameable.m_commandable = true;
            Plugin.Log.LogInfo(especie + ": agora pode seguir o jogador (m_commandable = true)");
        }
    }
}
