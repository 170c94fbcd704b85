// Stand-in for the Unity engine's UnityEngine.Object: names, destruction (Destroy at the end of the frame,
// DestroyImmediate at once, a destroyed object equal to null) and Instantiate, which copies a whole hierarchy with
// every component's serialized fields and points references into the copied hierarchy at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}

public class Object
{
    /// <summary>Every object made since the world's start, as the engine's own object table.</summary>
    internal static readonly List<Object> Todos = new List<Object>();

    internal bool destruido;
    [SerializeField] private string m_Name = "";

    public Object()
    {
        Todos.Add(this);
    }

    public virtual string name
    {
        get => m_Name;
        set => m_Name = value;
    }

    public override string ToString() => $"{name} ({GetType().FullName})";

    private static bool Nulo(Object o) => ReferenceEquals(o, null) || o.destruido;

    public static bool operator ==(Object a, Object b) => Nulo(a) ? Nulo(b) : !Nulo(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object exists) => !Nulo(exists);

    public override bool Equals(object other) => other is Object o ? this == o : other == null && Nulo(this);
    public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

    /// <summary>Live objects of that type; GameObjects and components only where active in the world.</summary>
    public static T[] FindObjectsOfType<T>() where T : Object => Todos.OfType<T>().Where(o => o
        && (o is GameObject g ? g.activeInHierarchy : !(o is Component c) || c.gameObject.activeInHierarchy)).ToArray();

    public static void Destroy(Object obj) => EngineHost.Destruir(obj);

    public static void DestroyImmediate(Object obj)
    {
        if (!Nulo(obj)) obj.DestruirAgora();
    }

    internal virtual void DestruirAgora() => destruido = true;

    public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

    public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
        Copiar(original, null, false, t => t.SetPositionAndRotation(position, rotation));

    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
        Copiar(original, parent, worldPositionStays, null);

    private static T Copiar<T>(T original, Transform parent, bool mundo, Action<Transform> posicionar) where T : Object
    {
        // Any other kind of object throws here, unlike Unity, which can also clone assets such as
        // materials, meshes and ScriptableObjects.
        GameObject fonte = original as GameObject ?? (original as Component)?.gameObject
            ?? throw new ArgumentException("Only GameObjects and components can be instantiated here.");
        var mapa = new Dictionary<Object, Object>();
        GameObject copia = CopiarHierarquia(fonte, mapa);
        copia.name = fonte.name + "(Clone)";
        foreach (var par in mapa.Where(p => p.Key is Component && !(p.Key is Transform)))
        {
            CopiarCampos(par.Key, par.Value, mapa);
        }
        Transform t = copia.transform;
        if (parent != null)
        {
            if (mundo)
            {
                Vector3 p = fonte.transform.position;
                Quaternion r = fonte.transform.rotation;
                t.SetParent(parent, false);
                t.SetPositionAndRotation(p, r);
            }
            else
            {
                t.SetParent(parent, false);
            }
        }
        posicionar?.Invoke(t);
        GameObject.Despertar(copia);
        return (T)mapa[original];
    }

    private static GameObject CopiarHierarquia(GameObject fonte, Dictionary<Object, Object> mapa)
    {
        var copia = new GameObject(fonte.name);
        copia.layer = fonte.layer;
        copia.ativo = fonte.ativo;
        mapa[fonte] = copia;
        mapa[fonte.transform] = copia.transform;
        copia.transform.CopiarLocal(fonte.transform);
        foreach (Component c in fonte.componentes.Where(c => !(c is Transform)))
        {
            var nova = (Component)Activator.CreateInstance(c.GetType(), true);
            copia.Anexar(nova);
            mapa[c] = nova;
        }
        foreach (Transform filho in fonte.transform)
        {
            CopiarHierarquia(filho.gameObject, mapa).transform.PorPai(copia.transform);
        }
        return copia;
    }

    /// <summary>Serialized fields: public ones and those marked SerializeField, as the engine copies them.</summary>
    private static void CopiarCampos(object de, object para, Dictionary<Object, Object> mapa)
    {
        for (Type tipo = de.GetType(); tipo != null && tipo != typeof(Object); tipo = tipo.BaseType)
        {
            foreach (FieldInfo f in tipo.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Public readonly fields pass this test and are copied here, while Unity's
                // serializer skips readonly fields.
                if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                f.SetValue(para, CopiarValor(f.GetValue(de), mapa));
            }
        }
    }

    private static object CopiarValor(object valor, Dictionary<Object, Object> mapa)
    {
        switch (valor)
        {
            case null:
            case string _:
                return valor;
            case Object o:
                return mapa.TryGetValue(o, out Object copia) ? copia : o;
            case Array a:
                var nova = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) nova.SetValue(CopiarValor(a.GetValue(i), mapa), i);
                return nova;
            case IList lista when valor.GetType().IsGenericType:
                var outra = (IList)Activator.CreateInstance(valor.GetType());
                foreach (object item in lista) outra.Add(CopiarValor(item, mapa));
                return outra;
        }
        Type tipo = valor.GetType();
        // Every struct is copied as is here, and a class without [Serializable] (a Dictionary, for
        // instance) is shared by reference with the original. Unity serializes only [Serializable]
        // structs and classes, so a clone made there keeps its own field initializer value for the
        // rest.
        if (tipo.IsValueType || !tipo.IsDefined(typeof(SerializableAttribute), false)) return valor;
        object objeto = FormatterServices.GetUninitializedObject(tipo);
        CopiarCampos(valor, objeto, mapa);
        return objeto;
    }
}
