// Stand-in for the Unity engine's physics types: rigidbodies, joints and colliders keep their fields, with no
// simulation; Physics.IgnoreCollision records pairs; LayerMask knows the game's layer names.
using System.Collections.Generic;

namespace UnityEngine;

public class Rigidbody : Component
{
    public float mass = 1f;
    public Vector3 velocity;
    public Vector3 angularVelocity;
    public float angularDrag = 0.05f;
    public Vector3 centerOfMass;

    /// <summary>
    /// No physics runs here, so a body counts as asleep only while both velocities stay at zero,
    /// whereas the engine puts bodies to sleep by its own thresholds over time.
    /// </summary>
    public bool IsSleeping() => velocity == Vector3.zero && angularVelocity == Vector3.zero;
}

public class Joint : Component
{
    public Rigidbody connectedBody;
    public Vector3 anchor;
    public Vector3 connectedAnchor;
    public bool autoConfigureConnectedAnchor = true;
    public Vector3 axis = Vector3.right;
    public float breakForce = float.PositiveInfinity;
    public float breakTorque = float.PositiveInfinity;
    public float massScale = 1f;
}

public class HingeJoint : Joint
{
}

public enum ConfigurableJointMotion
{
    Locked,
    Limited,
    Free,
}

public struct SoftJointLimit
{
    public float limit;
}

public class ConfigurableJoint : Joint
{
    public Vector3 secondaryAxis = Vector3.up;
    public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free;
    public ConfigurableJointMotion yMotion = ConfigurableJointMotion.Free;
    public ConfigurableJointMotion zMotion = ConfigurableJointMotion.Free;
    public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free;
    public ConfigurableJointMotion angularYMotion = ConfigurableJointMotion.Free;
    public ConfigurableJointMotion angularZMotion = ConfigurableJointMotion.Free;
    public SoftJointLimit lowAngularXLimit;
    public SoftJointLimit highAngularXLimit;
    public SoftJointLimit angularZLimit;
}

public abstract class Collider : Component
{
    public bool isTrigger;

    /// <summary>The world-space box around the collider.</summary>
    public abstract Bounds bounds { get; }

    /// <summary>The world-space box around a box in a transform's local space.</summary>
    internal static Bounds NoMundo(Transform t, Bounds local)
    {
        Vector3 e = local.extents;
        var b = new Bounds(t.TransformPoint(local.center), Vector3.zero);
        foreach (float x in new[] { -1f, 1f })
        foreach (float y in new[] { -1f, 1f })
        foreach (float z in new[] { -1f, 1f })
            b.Encapsulate(t.TransformPoint(local.center + new Vector3(x * e.x, y * e.y, z * e.z)));
        return b;
    }
}

public class BoxCollider : Collider
{
    public Vector3 center;
    public Vector3 size = Vector3.one;

    public override Bounds bounds => NoMundo(transform, new Bounds(center, size));
}

public class MeshCollider : Collider
{
    public Mesh sharedMesh;

    public override Bounds bounds => NoMundo(transform, sharedMesh != null ? sharedMesh.bounds : default);
}

public static class Physics
{
    internal static readonly HashSet<(Collider, Collider)> Ignorados = new HashSet<(Collider, Collider)>();

    /// <summary>
    /// The body is empty here because no physics scene exists to sync transforms to.
    /// </summary>
    public static void SyncTransforms()
    {
    }

    public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
    {
        Ignorados.Remove((collider2, collider1));
        if (ignore) Ignorados.Add((collider1, collider2));
        else Ignorados.Remove((collider1, collider2));
    }

    public static bool GetIgnoreCollision(Collider collider1, Collider collider2) =>
        Ignorados.Contains((collider1, collider2)) || Ignorados.Contains((collider2, collider1));
}

public struct LayerMask
{
    private static readonly string[] Nomes =
    {
        "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "effect", "character", "piece",
        "terrain", "item", "ghost", "character_trigger", "static_solid", "piece_nonsolid", "character_ghost",
        "hitbox", "skybox", "Weapon", "blocker", "pathblocker", "viewblock", "", "", "", "", "vehicle",
    };

    public static int NameToLayer(string layerName) => System.Array.IndexOf(Nomes, layerName);
}
