// The host's part: the game and BepInEx can't run here, so this starts the world with the plug-in (BepInEx/ under
// the current folder), prints the log and the game's messages, and runs one action a line of standard input:
//   place NAME [METRES]   builds the Hammer's piece NAME that many metres (default 4) in front of the player
//   use NAME [N]          on the N-th nearest usable object named NAME...: prints the hover text, presses use (E)
//   key KEYS              holds the keys joined by + for one frame, e.g. key LeftControl+F6
//   wait SECONDS          runs frames for that much game time
//   list                  the Hammer's pieces and the recipes, with stations and requirements
//   show NAME             each object named NAME..., with its position; for a character, tamed and what it follows
//   anything else         goes to the game's console, e.g. devcommands, mv_domado Lox 2
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Montarias;
using UnityEngine;
using Object = UnityEngine.Object;

GameHost.StartWorld<Plugin>(Directory.GetCurrentDirectory());
string linha;
while ((linha = System.Console.ReadLine()) != null)
{
    string[] p = linha.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (p.Length == 0) continue;
    System.Console.WriteLine("> " + linha);
    switch (p[0])
    {
        case "place":
            Colocar(p[1], p.Length > 2 ? Numero(p[2]) : 4f);
            break;
        case "use":
            Usar(p[1], p.Length > 2 ? int.Parse(p[2]) : 1);
            break;
        case "key":
            Input.Hold(p[1].Split('+').Select(Enum.Parse<KeyCode>).ToArray());
            EngineHost.Step();
            break;
        case "wait":
            EngineHost.Run(Numero(p[1]));
            break;
        case "list":
            Listar();
            break;
        case "show":
            foreach (GameObject go in NoMundo(p[1])) Mostrar(go);
            break;
        default:
            global::Console.instance.TryRunCommand(linha);
            break;
    }
}

static float Numero(string texto) => float.Parse(texto, CultureInfo.InvariantCulture);

static Transform Jogador() => Player.m_localPlayer.transform;

static PieceTable Martelo() => ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;

// Root objects in the world, nearest to the player first.
static GameObject[] NoMundo(string nome) => Object.FindObjectsOfType<GameObject>()
    .Where(g => g.transform.parent == null && g.name.StartsWith(nome, StringComparison.Ordinal))
    .OrderBy(g => Vector3.Distance(g.transform.position, Jogador().position)).ToArray();

static void Colocar(string nome, float metros)
{
    PieceTable tabela = Martelo();
    GameObject prefab = tabela.m_pieces.FirstOrDefault(x => x.name == nome);
    if (prefab == null)
    {
        System.Console.WriteLine("No piece " + nome + " in the Hammer's table");
        return;
    }
    GameObject peca = Object.Instantiate(prefab, Jogador().position + Jogador().forward * metros, Jogador().rotation);
    System.Console.WriteLine($"Placed {peca.name} at {peca.transform.position}");
}

static void Usar(string nome, int n)
{
    GameObject alvo = NoMundo(nome).Where(g => g.GetComponentInChildren<Hoverable>() != null || g.GetComponentInChildren<Interactable>() != null)
        .Skip(n - 1).FirstOrDefault();
    if (alvo == null)
    {
        System.Console.WriteLine("Nothing named " + nome);
        return;
    }
    Hoverable hover = alvo.GetComponentInChildren<Hoverable>();
    if (hover != null) System.Console.WriteLine("Hover: " + hover.GetHoverText().Replace("\n", " | "));
    Interactable interactable = alvo.GetComponentInChildren<Interactable>();
    if (interactable != null) interactable.Interact(Player.m_localPlayer, false, false);
}

static string Requisitos(Piece.Requirement[] requisitos) =>
    string.Join(", ", requisitos.Select(r => $"{(r.m_resItem != null ? r.m_resItem.name : "?")} {r.m_amount}"));

static string Estacao(CraftingStation estacao) =>
    estacao != null ? $"{Utils.GetPrefabName(estacao.gameObject)} ({estacao.m_name})" : "-";

static void Listar()
{
    PieceTable tabela = Martelo();
    System.Console.WriteLine("Hammer pieces:");
    foreach (Piece peca in tabela.m_pieces.Select(x => x.GetComponent<Piece>()))
        System.Console.WriteLine($"  {peca.name} \"{peca.m_name}\" at {Estacao(peca.m_craftingStation)}: {Requisitos(peca.m_resources)}");
    System.Console.WriteLine("Recipes:");
    foreach (Recipe receita in ObjectDB.instance.m_recipes)
        System.Console.WriteLine($"  {receita.m_item.name} \"{receita.m_item.m_itemData.m_shared.m_name}\" at {Estacao(receita.m_craftingStation)}: {Requisitos(receita.m_resources)}");
}

static void Mostrar(GameObject go)
{
    string texto = $"{go.name} at {go.transform.position}";
    Character personagem = go.GetComponent<Character>();
    if (personagem != null)
    {
        GameObject seguido = go.GetComponent<BaseAI>()?.GetFollowTarget();
        texto += $" tamed={personagem.IsTamed()} follows={(seguido != null ? seguido.name : "nothing")}";
    }
    System.Console.WriteLine(texto);
}
