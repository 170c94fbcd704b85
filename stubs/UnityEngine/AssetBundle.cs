// Stand-in for the Unity engine's AssetBundle. The placeholder bundle is a text file, one asset a line:
//   a prefab path (children joined by '/'), its local position x y z, and for a blank box renderer a size x y z;
//   or a single name, an icon (Sprite).
// Lines starting with '#' are comments. The prefabs are kept out of the world, as assets are.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine;

public class AssetBundle : Object
{
    private readonly List<Object> ativos = new List<Object>();

    public static AssetBundle LoadFromFile(string path)
    {
        if (!File.Exists(path)) return null;
        var bundle = new AssetBundle { name = Path.GetFileName(path) };
        var guarda = new GameObject("AssetBundle " + bundle.name);
        guarda.SetActive(false);
        var material = new Material(Shader.Find("Standard")) { name = "placeholder" };
        foreach (string linha in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
        {
            string[] partes = linha.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
            if (partes.Length == 1)
            {
                bundle.ativos.Add(new Sprite { name = partes[0] });
                continue;
            }
            float[] n = partes.Skip(1).Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            Transform t = guarda.transform;
            foreach (string nome in partes[0].Split('/'))
            {
                t = t.Find(nome) ?? Filho(t, nome, bundle);
            }
            t.localPosition = new Vector3(n[0], n[1], n[2]);
            if (n.Length < 6) continue;
            MeshRenderer.CaixaEmBranco(t.gameObject, "box", new Vector3(n[3], n[4], n[5]), material);
        }
        return bundle;
    }

    private static Transform Filho(Transform pai, string nome, AssetBundle bundle)
    {
        var go = new GameObject(nome);
        go.transform.SetParent(pai, false);
        if (pai.parent == null) bundle.ativos.Add(go);
        return go.transform;
    }

    public T LoadAsset<T>(string name) where T : Object => ativos.OfType<T>().FirstOrDefault(a => a.name == name);
}
