// Stand-in for the game's own assembly (Valheim): the global types that the plug-in uses, with the behaviour its
// jobs rest on: the character list, taming, following on command, messages, the console and the databases.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public static class Utils
{
    /// <summary>The prefab's name: an instance's name without "(Clone)".</summary>
    public static string GetPrefabName(GameObject gameObject)
    {
        string nome = gameObject.name;
        int i = nome.IndexOf("(Clone)", StringComparison.Ordinal);
        return i < 0 ? nome : nome.Substring(0, i);
    }
}

public class ZNetView : MonoBehaviour
{
    private bool valido;

    private void Awake() => valido = true;

    /// <summary>Valid for an object in the world, not for a prefab.</summary>
    public bool IsValid() => valido && this;
}

/// <summary>
/// This is a plain class that is set up with new here, whereas in the game ZNetScene is a component
/// on a scene object. GetPrefab scans the list on each call, so a prefab appended to m_prefabs is
/// found at once, whereas the game looks names up in a dictionary that it builds from that list.
/// </summary>
public class ZNetScene
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p && p.name == name);
}

public class Character : MonoBehaviour
{
    private static readonly List<Character> Personagens = new List<Character>();

    public string m_name = "";
    public float m_runSpeed = 7f;
    public float m_health = 100f;
    private float vida;
    private bool domado;

    protected virtual void Awake()
    {
        vida = m_health;
        Personagens.Add(this);
    }

    private void OnDestroy() => Personagens.Remove(this);

    public static List<Character> GetAllCharacters() => Personagens;

    public void SetHealth(float health) => vida = health;
    public bool IsDead() => vida <= 0f;
    public bool IsTamed() => domado;
    public void SetTamed(bool tamed) => domado = tamed;

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
    }
}

public class Humanoid : Character
{
    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        MessageHud.instance?.ShowMessage(type, msg);
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    protected override void Awake()
    {
        base.Awake();
        m_localPlayer = this;
    }
}

public class BaseAI : MonoBehaviour
{
    private GameObject seguido;

    public void SetFollowTarget(GameObject go) => seguido = go;
    public GameObject GetFollowTarget() => seguido;
}

public class MonsterAI : BaseAI
{
}

public class Tameable : MonoBehaviour, Hoverable, Interactable
{
    public bool m_commandable;

    /// <summary>Tames every tameable character within the radius.</summary>
    public static void TameAllInArea(Vector3 point, float radius)
    {
        foreach (Character c in Character.GetAllCharacters().ToList())
        {
            if (c.GetComponent<Tameable>() != null && Vector3.Distance(c.transform.position, point) < radius) c.SetTamed(true);
        }
    }

    private Character Dono => GetComponent<Character>();

    public string GetHoverName() => Dono.m_name;

    public string GetHoverText()
    {
        string texto = GetHoverName() + (Dono.IsTamed() ? " ( tamed )" : "");
        if (Dono.IsTamed() && m_commandable) texto += "\n[<color=yellow><b>$KEY_Use</b></color>] Follow / Stay";
        return Localization.instance.Localize(texto);
    }

    /// <summary>Use on a tamed commandable animal toggles following the user.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !Dono.IsTamed() || !m_commandable) return false;
        var ia = GetComponent<BaseAI>();
        bool seguia = ia.GetFollowTarget() == user.gameObject;
        ia.SetFollowTarget(seguia ? null : user.gameObject);
        user.Message(MessageHud.MessageType.Center, GetHoverName() + (seguia ? " stays" : " follows you"));
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public class Vagon : MonoBehaviour
{
    public Rigidbody[] m_wheels = new Rigidbody[0];
}

public class ImpactEffect : MonoBehaviour
{
    public float m_minVelocity;
}

public class WearNTear : MonoBehaviour
{
    public bool m_autoCreateFragments = true;
    public GameObject[] m_fragmentRoots = new GameObject[0];
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public bool m_craftRequireRoof = true;
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc,
        Crafting,
        Building,
        Furniture,
    }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel;
        public bool m_recover = true;
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
    }

    [Serializable]
    public class SharedData
    {
        public string m_name = "";
        public string m_description = "";
        public PieceTable m_buildPieces;
    }

    public ItemData m_itemData = new ItemData();
}

public class Recipe : UnityEngine.Object
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class ObjectDB
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    /// <summary>
    /// This scans m_items on every call, so items added later are found at once. In the game
    /// ObjectDB is a component and looks items up in a hash table that it rebuilds from m_items.
    /// </summary>
    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i && i.name == name);
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }

    public static MessageHud instance;

    /// <summary>
    /// Here the text goes to standard output and not onto the screen.
    /// </summary>
    public void ShowMessage(MessageType type, string text) => System.Console.WriteLine($"[HUD {type}] {text}");
}

public class Localization
{
    public static Localization instance;
    /// <summary>
    /// Only KEY_Use is known, so any other $token, such as $item_wood, is left as written, whereas
    /// the game's table translates item and piece names.
    /// </summary>
    private readonly Dictionary<string, string> palavras = new Dictionary<string, string> { ["KEY_Use"] = "E" };

    /// <summary>Replaces each $word that it knows, such as $KEY_Use, the use key.</summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => palavras.TryGetValue(m.Groups[1].Value, out string p) ? p : m.Value);
}

/// <summary>The game's console: prints, and runs typed commands; cheat commands only after devcommands.</summary>
public class Console
{
    public static Console instance;
    internal static readonly Dictionary<string, (bool cheat, Action<string[]> run)> Comandos =
        new Dictionary<string, (bool, Action<string[]>)>(StringComparer.OrdinalIgnoreCase);
    private bool cheats;

    public void Print(string text) => System.Console.WriteLine(text);

    public void TryRunCommand(string text)
    {
        string[] partes = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (partes.Length == 0) return;
        if (partes[0] == "devcommands")
        {
            cheats = !cheats;
            Print("Dev commands: " + cheats);
        }
        else if (!Comandos.TryGetValue(partes[0], out var comando)) Print("Unknown command: " + partes[0]);
        else if (comando.cheat && !cheats) Print("Cheats are not enabled: type devcommands first");
        else comando.run(partes.Skip(1).ToArray());
    }
}
