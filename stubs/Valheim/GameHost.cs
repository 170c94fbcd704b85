// Stand-in for the game's start (the host's part): the world's start in one call, used by the example and the tests.
// It empties the world, lays out BepInEx's folders under a game folder, loads the plug-in as BepInEx does, builds
// the game's prefabs that the plug-in clones or looks up (blank boxes where the game has art), raises
// OnVanillaPrefabsAvailable, resolves pieces and recipes, and spawns the local player at the origin facing +z.
using BepInEx;
using Jotunn.Managers;
using UnityEngine;

public static class GameHost
{
    private static Transform prefabs;
    private static Material madeira;

    public static TPlugin StartWorld<TPlugin>(string gameRoot) where TPlugin : BaseUnityPlugin
    {
        EngineHost.Reset();
        Paths.SetGameRoot(gameRoot);
        Console.instance = new Console();
        Console.Comandos.Clear();
        MessageHud.instance = new MessageHud();
        Localization.instance = new Localization();
        PrefabManager.Reiniciar();
        PieceManager.Reiniciar();
        ItemManager.Reiniciar();
        var plugin = new GameObject("BepInEx_Manager").AddComponent<TPlugin>();

        // The prefabs are ordinary objects under this inactive root rather than assets, so they
        // sit in the engine's object list, and FindObjectsOfType skips them only because the root
        // is inactive.
        var raiz = new GameObject("_NetScenePrefabs");
        raiz.SetActive(false);
        prefabs = raiz.transform;
        new Shader("Custom/Piece");
        madeira = new Material(Shader.Find("Custom/Piece")) { name = "darkwood" };
        ZNetScene.instance = new ZNetScene();
        ObjectDB.instance = new ObjectDB();
        ConstruirCarroca();
        ConstruirBancada();
        Animal("Lox", 8f, 1000f, new Vector3(1.6f, 2.4f, 3.2f), false);
        Animal("Boar", 5f, 20f, new Vector3(0.6f, 0.7f, 1.1f), false);
        Animal("Wolf", 9f, 80f, new Vector3(0.5f, 0.9f, 1.4f), true);
        Animal("Deer", 9f, 10f, new Vector3(0.5f, 1.3f, 1.4f), null);
        Animal("Hen", 3f, 10f, new Vector3(0.3f, 0.4f, 0.4f), false);
        Animal("Asksvin", 10f, 400f, new Vector3(0.9f, 1.6f, 2.6f), true);
        Item("Wood", "$item_wood");
        Item("BronzeNails", "$item_bronzenails");
        var martelo = Item("Hammer", "$item_hammer");
        var tabela = Objeto("_HammerPieceTable", prefabs, Vector3.zero).AddComponent<PieceTable>();
        martelo.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = tabela;
        var jogador = Objeto("Player", prefabs, Vector3.zero);
        jogador.AddComponent<Player>().m_name = "Player";
        jogador.AddComponent<Rigidbody>();
        jogador.AddComponent<ZNetView>();
        ZNetScene.instance.m_prefabs.Add(jogador);

        PrefabManager.AvisarPrefabsProntos();
        ItemManager.Instance.Resolver();
        PieceManager.Instance.Resolver();
        Object.Instantiate(jogador, Vector3.zero, Quaternion.identity);
        return plugin;
    }

    private static GameObject Objeto(string nome, Transform pai, Vector3 local)
    {
        var go = new GameObject(nome);
        go.transform.SetParent(pai, false);
        go.transform.localPosition = local;
        return go;
    }

    /// <summary>A child with a blank box renderer of that size.</summary>
    private static GameObject Caixa(string nome, Transform pai, Vector3 local, Vector3 tamanho, Material material = null)
    {
        GameObject go = Objeto(nome, pai, local);
        MeshRenderer.CaixaEmBranco(go, nome, tamanho, material);
        return go;
    }

    private static GameObject Prefab(string nome)
    {
        GameObject go = Objeto(nome, prefabs, Vector3.zero);
        go.AddComponent<ZNetView>();
        ZNetScene.instance.m_prefabs.Add(go);
        return go;
    }

    private static void ConstruirCarroca()
    {
        GameObject carroca = Prefab("Cart");
        carroca.layer = LayerMask.NameToLayer("vehicle");
        Rigidbody corpo = carroca.AddComponent<Rigidbody>();
        corpo.mass = 60f;
        carroca.AddComponent<Vagon>();
        carroca.AddComponent<Piece>().m_name = "$piece_cart";
        carroca.AddComponent<WearNTear>();
        carroca.AddComponent<ImpactEffect>().m_minVelocity = 1f;
        carroca.AddComponent<LODGroup>();
        Transform t = carroca.transform;
        Objeto("AttachPoint", t, new Vector3(0f, 0.55f, 1.9f));
        Objeto("LineAttach0", t, new Vector3(0.6f, 0.6f, 2f));
        Objeto("LineAttach1", t, new Vector3(-0.6f, 0.6f, 2f));
        var rodas = new Rigidbody[2];
        foreach (int i in new[] { 0, 1 })
        {
            var posicao = new Vector3(i == 0 ? 0.85f : -0.85f, 0.51f, -0.2f);
            GameObject roda = Caixa("Wheel" + (i + 1), t, posicao, new Vector3(0.1f, 1.02f, 1.02f), madeira);
            rodas[i] = roda.AddComponent<Rigidbody>();
            rodas[i].mass = 10f;
            roda.AddComponent<MeshCollider>().sharedMesh = roda.GetComponent<MeshFilter>().sharedMesh;
            HingeJoint eixo = roda.AddComponent<HingeJoint>();
            eixo.connectedBody = corpo;
            eixo.autoConfigureConnectedAnchor = false;
            eixo.connectedAnchor = posicao;
            Caixa("default", roda.transform, Vector3.zero, new Vector3(0.12f, 0.3f, 0.3f));
        }
        carroca.GetComponent<Vagon>().m_wheels = rodas;
        GameObject vagao = Objeto("Vagon", t, Vector3.zero);
        BoxCollider caixa = vagao.AddComponent<BoxCollider>();
        caixa.size = new Vector3(1.6f, 0.8f, 2.4f);
        caixa.center = new Vector3(0f, 1f, 0f);
        foreach (string estado in new[] { "new", "worn", "broken" })
        {
            GameObject e = Objeto(estado, vagao.transform, Vector3.zero);
            Caixa("cart", e.transform, new Vector3(0f, 0.95f, 0f), new Vector3(1.5f, 0.7f, 2.4f));
            e.SetActive(estado == "new");
        }
        GameObject colisores = Objeto("colliders", vagao.transform, Vector3.zero);
        Objeto("bottom", colisores.transform, new Vector3(0f, 0.65f, 0f)).AddComponent<BoxCollider>().size = new Vector3(1.5f, 0.1f, 2.4f);
        Objeto("Container", t, new Vector3(0f, 1f, 0f));
        GameObject carga = Objeto("load", t, new Vector3(0f, 1f, 0f));
        Objeto("point0", carga.transform, Vector3.zero);
    }

    private static void ConstruirBancada()
    {
        GameObject bancada = Prefab("piece_workbench");
        bancada.layer = LayerMask.NameToLayer("piece");
        CraftingStation estacao = bancada.AddComponent<CraftingStation>();
        estacao.m_name = "$piece_workbench";
        bancada.AddComponent<Piece>().m_name = "$piece_workbench";
        Transform t = bancada.transform;
        GameObject fragmentos = Objeto("WorkbenchBroken_Destruction", t, Vector3.zero);
        bancada.AddComponent<WearNTear>().m_fragmentRoots = new[] { fragmentos };
        foreach (string estado in new[] { "New", "Worn", "Broken" })
        {
            GameObject e = Objeto(estado, t, Vector3.zero);
            Caixa("workbench", e.transform, new Vector3(0f, 0.5f, 0f), new Vector3(2f, 1f, 1f));
            e.SetActive(estado == "New");
        }
        Caixa("floor_2x2_snow", t, Vector3.zero, new Vector3(2f, 0.05f, 2f));
        BoxCollider colisor = Objeto("collider", t, Vector3.zero).AddComponent<BoxCollider>();
        colisor.size = new Vector3(2f, 1f, 1f);
        colisor.center = new Vector3(0f, 0.5f, 0f);
        Objeto("roof_check_pint", t, new Vector3(0f, 1.1f, 0f));
    }

    /// <summary>A creature; tameable when commandable is not null, and then following on command if it is true.</summary>
    private static void Animal(string nome, float corrida, float vida, Vector3 tamanho, bool? commandable)
    {
        GameObject animal = Prefab(nome);
        animal.layer = LayerMask.NameToLayer("character");
        Character personagem = animal.AddComponent<Character>();
        personagem.m_name = nome;
        personagem.m_runSpeed = corrida;
        personagem.m_health = vida;
        animal.AddComponent<MonsterAI>();
        if (commandable != null) animal.AddComponent<Tameable>().m_commandable = commandable.Value;
        animal.AddComponent<Rigidbody>().mass = vida;
        BoxCollider colisor = animal.AddComponent<BoxCollider>();
        colisor.size = tamanho;
        colisor.center = new Vector3(0f, tamanho.y / 2f, 0f);
        Caixa("Visual", animal.transform, new Vector3(0f, tamanho.y / 2f, 0f), tamanho);
    }

    private static GameObject Item(string nome, string texto)
    {
        GameObject item = Prefab(nome);
        item.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = texto;
        item.AddComponent<Rigidbody>();
        Caixa("model", item.transform, Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f));
        ObjectDB.instance.m_items.Add(item);
        return item;
    }
}
