/*
 * Logs one snapshot of body position and mass, plus each wheel's joints, colliders and children,
 * for at most three carts. Start runs as a coroutine: it skips objects without a valid ZNetView,
 * claims a slot in the shared counter, waits three seconds and then writes one log entry built
 * with DescreverRoda.
 */
namespace Montarias;

using System.Collections;
using System.Text;
using UnityEngine;

// Diagnóstico: registra no log a posição, a massa, as juntas e os colisores das rodas
// das primeiras carroças carregadas na sessão.
internal class DiagCarroca : MonoBehaviour
{
    /// <summary>
    /// Shared by all carts and incremented before the wait, so a cart destroyed during the wait
    /// still uses one of the three slots.
    /// </summary>
    private static int _registros;

    private IEnumerator Start()
    {
        ZNetView netView = GetComponent<ZNetView>();
        if (netView == null || !netView.IsValid() || _registros >= 3)
        {
            yield break;
        }
        _registros++;
        yield return new WaitForSeconds(3f);
        var sb = new StringBuilder();
        Rigidbody rb = GetComponent<Rigidbody>();
        // Mass prints as -1 when there is no Rigidbody.
        sb.AppendLine($"[Diag] {name} em jogo: pos={transform.position:F2} rot={transform.eulerAngles:F0} massa={(rb != null ? rb.mass : -1f)}");
        // Wheel3/Wheel4 are created only by the lox cart's registration, so the boar cart logs
        // them as absent.
        foreach (string nomeRaio in new[] { "Wheel1", "Wheel2", "Wheel3", "Wheel4" })
        {
            Transform t = transform.Find(nomeRaio);
            sb.AppendLine(t == null ? $"  {nomeRaio}: ausente" : DescreverRoda(t, transform));
        }
        Plugin.Log.LogInfo(sb.ToString());
    }

    internal static string DescreverRoda(Transform t, Transform carroca)
    {
        var sb = new StringBuilder();
        Rigidbody rb = t.GetComponent<Rigidbody>();
        // Positions are given in the cart's local space, so they can be compared with the offsets
        // set at registration.
        sb.AppendLine($"  {t.name}: local={carroca.InverseTransformPoint(t.position):F2} rotLocal={t.localEulerAngles:F0} escala={t.localScale.x:F2} massa={(rb != null ? rb.mass : -1f)} dormindo={rb != null && rb.IsSleeping()}");
        foreach (Joint j in t.GetComponents<Joint>())
        {
            // For a HingeJoint, the local axis is also converted to world space through the
            // wheel's rotation.
            string eixo = j is HingeJoint h ? $" eixoLocal={h.axis} eixoMundo={t.TransformDirection(h.axis):F2}" : "";
            sb.AppendLine($"    junta {j.GetType().Name}: anchor={j.anchor:F2} connectedAnchor={j.connectedAnchor:F2} auto={j.autoConfigureConnectedAnchor} ligadaAoCorpo={j.connectedBody != null}{eixo}");
        }
        foreach (Collider c in t.GetComponents<Collider>())
        {
            string malha = c is MeshCollider mc && mc.sharedMesh != null
                ? $" malha={mc.sharedMesh.name} tamanhoMalha={mc.sharedMesh.bounds.size:F2} centroMalha={mc.sharedMesh.bounds.center:F2}"
                : "";
            sb.AppendLine($"    colisor {c.GetType().Name}: bounds={c.bounds.size:F2} centro={carroca.InverseTransformPoint(c.bounds.center):F2}{malha}");
        }
        foreach (Transform filho in t)
        {
            sb.AppendLine($"    filho {filho.name}: local={filho.localPosition:F2} mundoNoEspacoDaCarroca={carroca.InverseTransformPoint(filho.position):F2}");
        }
        // TrimEnd drops the final newline because the caller adds its own with AppendLine.
        return sb.ToString().TrimEnd();
    }
}
