// Stand-in for the Unity engine's player loop, Time, Input and coroutines. EngineHost is the host's handle on it:
// one Step is one frame (Start, Update, coroutines, LateUpdate, end of frame, then the frame's Destroy calls), and
// Reset empties the world. It is not part of the engine's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public static class EngineHost
{
    internal static readonly List<MonoBehaviour> Comportamentos = new List<MonoBehaviour>();
    internal static readonly List<Coroutine> Rotinas = new List<Coroutine>();
    private static readonly List<Object> aDestruir = new List<Object>();
    private static readonly List<Action> proximoQuadro = new List<Action>();

    /// <summary>Game time of one frame.</summary>
    public const float Quadro = 1f / 60f;

    internal static void Destruir(Object obj)
    {
        if (obj) aDestruir.Add(obj);
    }

    /// <summary>Runs an action at the start of the next frame, as the engine's callbacks that come a frame later.</summary>
    internal static void NoProximoQuadro(Action acao)
    {
        lock (proximoQuadro) proximoQuadro.Add(acao);
    }

    public static void Reset()
    {
        foreach (GameObject go in Object.Todos.OfType<GameObject>().Where(g => g.transform.parent == null).ToList())
        {
            Object.DestroyImmediate(go);
        }
        foreach (Object o in Object.Todos) o.destruido = true;
        Object.Todos.Clear();
        Comportamentos.Clear();
        Rotinas.Clear();
        aDestruir.Clear();
        lock (proximoQuadro) proximoQuadro.Clear();
        Physics.Ignorados.Clear();
        Time.time = Time.unscaledTime = 0f;
        Input.Reiniciar();
    }

    private static readonly System.Diagnostics.Stopwatch Relogio = System.Diagnostics.Stopwatch.StartNew();

    /// <summary>One frame; frames are paced to real time, as a game held to its frame rate.</summary>
    public static void Step()
    {
        double espera = Quadro - Relogio.Elapsed.TotalSeconds;
        if (espera > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(espera));
        Relogio.Restart();
        // Game time grows by exactly one frame per Step, however long the frame really took; in
        // Unity, Time.time follows the measured frame time.
        Time.time += Quadro;
        Time.unscaledTime += Quadro;
        Input.ComecarQuadro();
        Action[] acoes;
        lock (proximoQuadro)
        {
            acoes = proximoQuadro.ToArray();
            proximoQuadro.Clear();
        }
        foreach (Action a in acoes) a();
        foreach (MonoBehaviour m in Vivos())
        {
            if (m.iniciado) continue;
            m.iniciado = true;
            if (m.Chamar("Start") is IEnumerator rotina) m.StartCoroutine(rotina);
        }
        foreach (MonoBehaviour m in Vivos()) m.Chamar("Update");
        // A coroutine started earlier in this frame, in Start or Update, that yielded null is
        // resumed here in the same frame. Unity resumes it only after the next frame's Update
        // calls.
        Rodar(false);
        foreach (MonoBehaviour m in Vivos()) m.Chamar("LateUpdate");
        Rodar(true);
        foreach (Object o in aDestruir.ToList()) Object.DestroyImmediate(o);
        aDestruir.Clear();
        Comportamentos.RemoveAll(m => m.destruido);
    }

    /// <summary>Runs frames for that much game time.</summary>
    public static void Run(float seconds)
    {
        for (float t = 0f; t < seconds - 1e-4f; t += Quadro) Step();
    }

    private static List<MonoBehaviour> Vivos() =>
        Comportamentos.Where(m => m && m.enabled && m.gameObject.activeInHierarchy).ToList();

    private static void Rodar(bool fimDoQuadro)
    {
        foreach (Coroutine c in Rotinas.ToList())
        {
            if (!c.dono || !c.dono.gameObject.activeInHierarchy) c.fim = true;
            else if (c.Pronta(fimDoQuadro)) c.Continuar();
        }
        Rotinas.RemoveAll(c => c.fim);
    }
}

public static class Time
{
    public static float time { get; internal set; }
    public static float unscaledTime { get; internal set; }
}

public enum KeyCode
{
    None = 0,
    E = 101,
    F6 = 287,
    F7 = 288,
    LeftShift = 304,
    LeftControl = 306,
    LeftAlt = 308,
}

/// <summary>Keys held this frame are set by the host with Hold before a Step.</summary>
public static class Input
{
    private static HashSet<KeyCode> seguras = new HashSet<KeyCode>();
    private static HashSet<KeyCode> antes = new HashSet<KeyCode>();
    private static HashSet<KeyCode> proximas = new HashSet<KeyCode>();

    public static void Hold(params KeyCode[] keys) => proximas.UnionWith(keys);

    internal static void ComecarQuadro()
    {
        antes = seguras;
        seguras = proximas;
        proximas = new HashSet<KeyCode>();
    }

    internal static void Reiniciar()
    {
        seguras.Clear();
        antes.Clear();
        proximas.Clear();
    }

    public static bool GetKey(KeyCode key) => seguras.Contains(key);
    public static bool GetKeyDown(KeyCode key) => seguras.Contains(key) && !antes.Contains(key);
}

public class YieldInstruction
{
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float segundos;

    public WaitForSeconds(float seconds)
    {
        segundos = seconds;
    }
}

public sealed class WaitForEndOfFrame : YieldInstruction
{
}

public sealed class Coroutine : YieldInstruction
{
    internal readonly MonoBehaviour dono;
    private readonly Stack<IEnumerator> pilha = new Stack<IEnumerator>();
    private object espera;
    private float ate;
    internal bool fim;

    internal Coroutine(MonoBehaviour dono, IEnumerator rotina)
    {
        this.dono = dono;
        pilha.Push(rotina);
    }

    internal bool Pronta(bool fimDoQuadro) => espera switch
    {
        WaitForEndOfFrame _ => fimDoQuadro,
        WaitForSeconds _ => !fimDoQuadro && Time.time >= ate - 1e-4f,
        Coroutine c => !fimDoQuadro && c.fim,
        _ => !fimDoQuadro,
    };

    internal void Continuar()
    {
        while (pilha.Count > 0)
        {
            IEnumerator topo = pilha.Peek();
            bool seguiu;
            try
            {
                seguiu = topo.MoveNext();
            }
            catch (Exception e)
            {
                System.Console.WriteLine($"[Unity] Exception in coroutine of {dono.GetType().Name}: {e}");
                break;
            }
            if (!seguiu)
            {
                pilha.Pop();
                continue;
            }
            espera = topo.Current;
            if (espera is IEnumerator dentro)
            {
                pilha.Push(dentro);
                continue;
            }
            if (espera is WaitForSeconds w) ate = Time.time + w.segundos;
            return;
        }
        fim = true;
    }
}
