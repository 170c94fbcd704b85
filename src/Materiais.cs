using System.Linq;
using global::Jotunn.Managers;
using UnityEngine;

namespace Montarias;

/// <summary>
/// Materials of the bundle models: the game's piece shader, its dark wood, and the models' local bounds.
/// </summary>
internal static class Materiais
{
    private const string ShaderPeca = "Custom/Piece";

    private const string NomeMadeiraEscura = "darkwood";

    private static Material? _madeiraEscura;

    /// <summary>
    /// Puts the game's piece shader on every material of every renderer in the model. Without that shader the
    /// materials are left as they are.
    /// </summary>
    public static void Aplicar(GameObject modelo)
    {
        Shader shader = Shader.Find(ShaderPeca);
        if (shader == null)
        {
            return;
        }
        foreach (Renderer renderer in modelo.GetComponentsInChildren<Renderer>(true))
        {
            foreach (Material material in renderer.sharedMaterials.Where(m => m != null))
            {
                material.shader = shader;
            }
        }
    }

    /// <summary>
    /// The game's dark wood material, found once and kept; null where the game has none.
    /// </summary>
    public static Material? MadeiraEscura()
    {
        if (_madeiraEscura == null)
        {
            _madeiraEscura = PrefabManager.Cache.GetPrefab<Material>(NomeMadeiraEscura);
        }
        return _madeiraEscura;
    }

    /// <summary>
    /// The bounds of the object's enabled renderers, in that object's local space. Empty bounds at the origin when
    /// it has none.
    /// </summary>
    public static Bounds LimitesLocais(GameObject objeto)
    {
        Transform raiz = objeto.transform;
        Bounds? limites = null;
        foreach (Renderer renderer in objeto.GetComponentsInChildren<Renderer>().Where(r => r.enabled))
        {
            Bounds b = renderer.bounds;
            foreach (float x in new[] { b.min.x, b.max.x })
            foreach (float y in new[] { b.min.y, b.max.y })
            foreach (float z in new[] { b.min.z, b.max.z })
            {
                Vector3 ponto = raiz.InverseTransformPoint(new Vector3(x, y, z));
                if (limites == null)
                {
                    limites = new Bounds(ponto, Vector3.zero);
                }
                else
                {
                    Bounds atual = limites.Value;
                    atual.Encapsulate(ponto);
                    limites = atual;
                }
            }
        }
        return limites ?? new Bounds(Vector3.zero, Vector3.zero);
    }
}
