// Stand-in for the Unity engine's GameObject, Component, Behaviour and MonoBehaviour: components, active state and
// the life cycle (Awake once the object is active in the world, Start before the first Update, OnDestroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum PrimitiveType
{
    Cube,
}

public sealed class GameObject : Object
{
    internal readonly List<Component> componentes = new List<Component>();
    internal bool ativo = true;

    public GameObject(string name)
    {
        this.name = name;
        Anexar(new Transform());
    }

    public GameObject() : this("New Game Object")
    {
    }

    public Transform transform => (Transform)componentes[0];
    public int layer { get; set; }
    public bool activeSelf => ativo;
    public bool activeInHierarchy => ativo && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        ativo = value;
        Despertar(this);
    }

    internal void Anexar(Component c)
    {
        c.dono = this;
        componentes.Add(c);
    }

    public T AddComponent<T>() where T : Component
    {
        var c = (T)Activator.CreateInstance(typeof(T), true);
        Anexar(c);
        if (c is MonoBehaviour m && activeInHierarchy) m.Acordar();
        return c;
    }

    public T GetComponent<T>() => componentes.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => componentes.OfType<T>().ToArray();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

    /// <summary>Without includeInactive, objects whose own active flag is off are skipped with their children.</summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var lista = new List<T>();
        Coletar(this, includeInactive, lista);
        return lista.ToArray();
    }

    private static void Coletar<T>(GameObject go, bool inativos, List<T> lista)
    {
        if (!inativos && !go.ativo) return;
        lista.AddRange(go.componentes.OfType<T>());
        foreach (Transform filho in go.transform) Coletar(filho.gameObject, inativos, lista);
    }

    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        var go = new GameObject(type.ToString());
        MeshRenderer.CaixaEmBranco(go, type.ToString(), Vector3.one);
        go.AddComponent<BoxCollider>();
        return go;
    }

    /// <summary>Runs Awake on every behaviour of the hierarchy that is active in the world and has not had it.</summary>
    internal static void Despertar(GameObject raiz)
    {
        if (raiz.destruido || !raiz.activeInHierarchy) return;
        foreach (MonoBehaviour m in raiz.GetComponentsInChildren<MonoBehaviour>().ToList())
        {
            if (!m.desperto && m.gameObject.activeInHierarchy) m.Acordar();
        }
    }

    internal override void DestruirAgora()
    {
        if (destruido) return;
        foreach (Transform filho in transform.Cast<Transform>().ToList()) filho.gameObject.DestruirAgora();
        foreach (Component c in componentes.Skip(1).ToList()) c.DestruirAgora();
        transform.PorPai(null);
        transform.destruido = destruido = true;
    }
}

public class Component : Object
{
    internal GameObject dono;

    public GameObject gameObject => dono;
    public Transform transform => dono.transform;

    public override string name
    {
        get => dono.name;
        set => dono.name = value;
    }

    public T GetComponent<T>() => dono.GetComponent<T>();
    public T[] GetComponents<T>() => dono.GetComponents<T>();
    public T GetComponentInChildren<T>() => dono.GetComponentInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => dono.GetComponentsInChildren<T>(includeInactive);

    internal override void DestruirAgora()
    {
        if (destruido) return;
        if (this is MonoBehaviour m && m.desperto) m.Chamar("OnDestroy");
        dono.componentes.Remove(this);
        destruido = true;
    }
}

public class Behaviour : Component
{
    [SerializeField] private bool m_Enabled = true;

    public bool enabled
    {
        get => m_Enabled;
        // Setting enabled calls neither OnEnable nor OnDisable, and no behaviour ever gets
        // OnEnable in this stub; Unity calls them whenever a behaviour turns on or off.
        set => m_Enabled = value;
    }
}

public class MonoBehaviour : Behaviour
{
    internal bool desperto;
    internal bool iniciado;

    internal void Acordar()
    {
        desperto = true;
        EngineHost.Comportamentos.Add(this);
        Chamar("Awake");
    }

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        // The coroutine starts even when the object is inactive; Unity logs an error and does not
        // start it.
        var c = new Coroutine(this, routine);
        EngineHost.Rotinas.Add(c);
        c.Continuar();
        return c;
    }

    /// <summary>Calls a life-cycle method of the behaviour's own class or its bases, as the engine does.</summary>
    internal object Chamar(string metodo)
    {
        for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            var m = t.GetMethod(metodo, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m == null) continue;
            try
            {
                return m.Invoke(this, null);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                System.Console.WriteLine($"[Unity] Exception in {GetType().Name}.{metodo}: {e.InnerException}");
                return null;
            }
        }
        return null;
    }
}
