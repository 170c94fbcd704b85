// Stand-in for the Unity engine's Transform: a real hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public sealed class Transform : Component, IEnumerable
{
    private readonly List<Transform> filhos = new List<Transform>();
    private Transform pai;

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent
    {
        get => pai;
        set => SetParent(value);
    }

    /// <summary>
    /// The loop walks a copy of the child list, so children reparented during the loop are still
    /// visited. Unity's enumerator reads the live child list by index.
    /// </summary>
    public IEnumerator GetEnumerator() => filhos.ToArray().GetEnumerator();

    public Vector3 position
    {
        get => pai == null ? localPosition : pai.TransformPoint(localPosition);
        set => localPosition = pai == null ? value : pai.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => pai == null ? localRotation : pai.rotation * localRotation;
        set => localRotation = pai == null ? value : Quaternion.Inverse(pai.rotation) * value;
    }

    public Vector3 lossyScale => pai == null ? localScale : Vector3.Scale(pai.lossyScale, localScale);

    public Vector3 eulerAngles
    {
        get => rotation.eulerAngles;
        set => rotation = Quaternion.Euler(value);
    }

    public Vector3 localEulerAngles
    {
        get => localRotation.eulerAngles;
        set => localRotation = Quaternion.Euler(value);
    }

    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
        return pai == null ? local : pai.TransformPoint(local);
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        Vector3 local = Quaternion.Inverse(localRotation) * ((pai == null ? p : pai.InverseTransformPoint(p)) - localPosition);
        return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
    }

    public Vector3 TransformDirection(Vector3 d) => rotation * d;

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }

    public void RotateAround(Vector3 point, Vector3 axis, float angle)
    {
        Quaternion q = Quaternion.AngleAxis(angle, axis);
        position = point + q * (position - point);
        rotation = q * rotation;
    }

    public void SetParent(Transform parent) => SetParent(parent, true);

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        Vector3 p = position, s = lossyScale;
        Quaternion r = rotation;
        PorPai(parent);
        if (worldPositionStays)
        {
            SetPositionAndRotation(p, r);
            Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
            localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
        }
        GameObject.Despertar(gameObject);
    }

    /// <summary>Changes the parent alone, keeping the local values.</summary>
    internal void PorPai(Transform novo)
    {
        pai?.filhos.Remove(this);
        pai = novo;
        novo?.filhos.Add(this);
    }

    internal void CopiarLocal(Transform de)
    {
        localPosition = de.localPosition;
        localRotation = de.localRotation;
        localScale = de.localScale;
    }

    /// <summary>A path of child names joined by '/'.</summary>
    public Transform Find(string n)
    {
        Transform atual = this;
        foreach (string parte in n.Split('/'))
        {
            atual = atual.filhos.Find(f => f.name == parte);
            if (atual == null) return null;
        }
        return atual;
    }
}
