/*
 * Builds and registers a four-wheel cart piece for the Lox by cloning the game's Cart prefab and
 * reshaping the clone in place. Registrar runs once. It loads the visual model from the asset
 * bundle and puts one copy under each new/worn/broken state of the Vagon body. It then takes the
 * wheel parts and the hitch point out of a temporary source instance (fonte) and moves the wheel
 * parts onto the Cart's physics wheels, two of which are cloned to make four. Finally it rebuilds
 * the collision boxes, container, load and hitch points, configures hitching through
 * CarrocaAtrelavel and adds the piece to the Hammer. A missing bundle asset, a missing Cart part
 * or missing Wheel1/Wheel2 stops the method before the piece is added.
 */
namespace Montarias;

using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

// Carroça grande de 4 rodas para o Lox: clona a peça Cart, troca o corpo pelo
// modelo próprio e mantém toda a física/atrelagem.
internal static class CarrocaLox
{
    public const string Nome = "MV_Carroca_Lox";
    private const string Visual = "MV_Carroca_Lox_Visual";

    /// <summary>
    /// Overall scale factor that V() and most offsets multiply by; for example, XRodas 0.96 becomes
    /// 1.2 m.
    /// </summary>
    public const float Escala = 1.25f;

    private const float RaioRodaDoJogo = 0.51f; // raio das rodas da Cart
    private const float ModeloTraseira = 0.62f; // raio da roda traseira no modelo
    private const float ModeloDianteira = 0.48f;
    /// <summary>
    /// The wheel transform is scaled by RaioRodas/RaioRodaDoJogo and the model part under it by
    /// RaioRodaDoJogo/model radius, so the drawn radius always ends at RaioRodas: rear 0.62 ×
    /// (0.8/0.51) × (0.51/0.62) = 0.8, and front 0.48 also gives 0.8.
    /// </summary>
    private const float RaioRodas = 0.8f; // metros após o Escala

    private const float XRodas = 0.96f;
    /// <summary>
    /// Height added to the visual copies, collision boxes, container and hitch, so they all sit the
    /// same amount above the root.
    /// </summary>
    private const float Elevacao = 0.25f;
    private const float BaseCorpo = 0.63f;

    /// <summary>
    /// Shorthand for a root-local point or size multiplied by Escala: V(0, 1, 0) is (0, 1.25, 0).
    /// </summary>
    private static Vector3 V(float x, float y, float z) => new Vector3(x, y, z) * Escala;

    public static void Registrar()
    {
        GameObject visual = Plugin.Bundle != null ? Plugin.Bundle.LoadAsset<GameObject>(Visual) : null;
        if (visual == null)
        {
            Plugin.Log.LogError($"Prefab {Visual} nao esta no bundle.");
            return;
        }

        // Cloning the Cart brings its Vagon, Rigidbody, wheel joints and hitch objects along;
        // every step below edits this clone.
        GameObject piece = Jotunn.Managers.PrefabManager.Instance.CreateClonedPrefab(Nome, "Cart");
        Transform raiz = piece.transform;
        var rbCarroca = piece.GetComponent<Rigidbody>();
        var vagon = piece.GetComponent<Vagon>();
        Transform carroceria = raiz.Find("Vagon");
        // Every later step needs these three, so without them nothing is registered.
        if (carroceria == null || vagon == null || rbCarroca == null)
        {
            Plugin.Log.LogError("Estrutura inesperada da Cart; carroca do lox nao registrada.");
            return;
        }

        // O LODGroup da Cart clonada ocultaria as partes novas conforme a distância.
        var lodGroup = piece.GetComponent<LODGroup>();
        if (lodGroup != null) Object.DestroyImmediate(lodGroup);

        // --- corpo: 1 cópia do visual dentro de cada estado (new/worn/broken) do Vagon ---
        GameObject fonte = Object.Instantiate(visual, raiz);

        // fonte is a scratch instance used only as a source of transforms found by Achar; it is
        // destroyed at the end, after its wheel parts have been moved onto the physics wheels.
        fonte.name = "_fonte";
        fonte.transform.localScale = Vector3.one * Escala;

        // Searches fonte, including inactive children, and returns the first match by name, or
        // null; it must be called before fonte is destroyed.
        Transform Achar(string nome) => fonte.GetComponentsInChildren<Transform>(true)
            .FirstOrDefault(t => t.name == nome);

        foreach (string estado in new[] { "new", "worn", "broken" })
        {
            Transform host = carroceria.Find(estado);
            if (host == null)
            {
                Plugin.Log.LogWarning($"Estado {estado} nao encontrado na Cart.");
                continue;
            }
            // The children are copied into a list before being destroyed, so the hierarchy does
            // not change under the running enumeration.
            foreach (Transform antigo in host.Cast<Transform>().ToList())
            {
                Object.DestroyImmediate(antigo.gameObject);
            }
            GameObject copia = Object.Instantiate(visual, host);
            copia.name = "Visual";
            copia.transform.localScale = Vector3.one * Escala;
            // Aligns the copy with the root and lifts it by Elevacao.
            copia.transform.SetPositionAndRotation(raiz.position + raiz.up * Elevacao, raiz.rotation);
            // Each state copy loses its wheels because the drawn wheels come from fonte and ride
            // on the physics wheels instead; its colliders are also removed so the visual adds no
            // collision of its own.
            foreach (Transform antigas in copia.GetComponentsInChildren<Transform>(true)
                .Where(x => x.name.Contains("_Roda_")).ToList())
            {
                if (antigas != null) Object.DestroyImmediate(antigas.gameObject);
            }
            foreach (Collider collider in copia.GetComponentsInChildren<Collider>(true))
            {
                Object.DestroyImmediate(collider);
            }

            // Eixos descem até o centro das rodas; suportes ligam cada eixo à caçamba.
            foreach (string eixo in new[] { "Carroca_EixoTraseiro", "Carroca_EixoFrontal" })
            {
                Transform eixoDaCopia = copia.GetComponentsInChildren<Transform>(true)
                    .FirstOrDefault(x => x.name == eixo);
                if (eixoDaCopia == null) continue;
                // The axle keeps its x and z in root space but is moved to the hub height.
                Vector3 eixoNoCarroca = raiz.InverseTransformPoint(eixoDaCopia.position);
                eixoNoCarroca.y = RaioRodas; // recentraliza o eixo no novo raio
                eixoDaCopia.position = raiz.TransformPoint(eixoNoCarroca);
                // folga is the gap from the hub to the bed: 1.0675 − 0.8 = 0.2675. No supports are
                // built below 0.02.
                float folga = 1.0675f - RaioRodas;
                if (folga < 0.02f) continue;
                foreach (float lado in new[] { -1f, 1f })
                {
                    var suporte = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    suporte.name = $"Suporte_{eixo}{(lado < 0 ? "_E" : "_D")}";
                    Object.DestroyImmediate(suporte.GetComponent<Collider>());
                    suporte.transform.SetParent(copia.transform, false);
                    // Each support is centred at x = ±0.55 × 1.25 = ±0.6875 and height 0.8 +
                    // 0.2675/2 ≈ 0.934, at the axle's z, so it spans from the hub up to the bed.
                    suporte.transform.SetPositionAndRotation(
                        raiz.TransformPoint(new Vector3(lado * 0.55f * Escala, RaioRodas + folga / 2f, eixoNoCarroca.z)),
                        raiz.rotation);
                    // The scale is divided by Escala because the parent copy is scaled by Escala,
                    // which leaves a world size of 0.16 × folga × 0.16.
                    suporte.transform.localScale = new Vector3(0.16f, folga, 0.16f) / Escala;
                    suporte.GetComponent<MeshRenderer>().sharedMaterial = Materiais.MadeiraEscura();
                }
            }

            // Varais ficam com a madeira escura.
            Materiais.Aplicar(copia);
            // Aplicar has already set materials on the whole copy; the shafts are then overridden
            // with dark wood in every slot, and keep Aplicar's materials when MadeiraEscura
            // returns null.
            Material madeira = Materiais.MadeiraEscura();
            if (madeira != null)
            {
                foreach (Renderer rVarais in copia.GetComponentsInChildren<Renderer>(true)
                             .Where(x => x.name.StartsWith("Carroca_Varal")))
                {
                    rVarais.sharedMaterials = Enumerable.Repeat(madeira, rVarais.sharedMaterials.Length).ToArray();
                }
            }
        }

        // --- rodas: Wheel1/Wheel2 da Cart recebem o desenho das traseiras; cópias delas
        //     (Wheel3/Wheel4) viram as dianteiras. ---
        Transform wheel1 = raiz.Find("Wheel1");
        Transform wheel2 = raiz.Find("Wheel2");
        if (wheel1 == null || wheel2 == null)
        {
            Plugin.Log.LogError("Rodas da Cart nao encontradas.");
            return;
        }
        foreach (Transform roda in new[] { wheel1, wheel2 })
        {
            // The Cart's own wheel mesh and its "default" child are removed so that only the
            // model's wheel is drawn.
            var msh = roda.GetComponent<MeshRenderer>();
            if (msh != null) Object.DestroyImmediate(msh);
            Transform mask = roda.Find("default");
            if (mask != null) Object.DestroyImmediate(mask.gameObject);
        }
        // The rotations are set before cloning so that Wheel3 and Wheel4 inherit them.
        wheel1.localRotation = Quaternion.Euler(0f, 270f, 0f);
        wheel2.localRotation = Quaternion.Euler(0f, 90f, 0f);

        var w3 = Object.Instantiate(wheel1.gameObject, raiz);
        w3.name = "Wheel3";
        var w4 = Object.Instantiate(wheel2.gameObject, raiz);
        w4.name = "Wheel4";
        // Each entry pairs a physics wheel with its model-part suffix and that part's radius in
        // the model: rear parts go on Wheel1/Wheel2 and front parts on the clones.
        var rodas = new[]
        {
            (t: wheel1, lado: "TD", raio: ModeloTraseira),
            (t: wheel2, lado: "TE", raio: ModeloTraseira),
            (t: w3.transform, lado: "FD", raio: ModeloDianteira),
            (t: w4.transform, lado: "FE", raio: ModeloDianteira),
        };
        foreach ((Transform t, string lado, float raio) in rodas)
        {
            Transform modeloRoda = Achar("Carroca_Roda_" + lado);
            Transform modeloAro = Achar($"Carroca_Roda_{lado}_Aro");
            if (modeloRoda == null || modeloAro == null)
            {
                Plugin.Log.LogError($"Roda {lado} nao encontrada no modelo.");
                continue;
            }
            Vector3 dentro = raiz.InverseTransformPoint(modeloRoda.position);
            // Keeps the model part's side and its front/back position, but forces the lateral
            // offset to ±0.96 × 1.25 = ±1.2 and the hub height to RaioRodas.
            dentro.x = Mathf.Sign(dentro.x) * XRodas * Escala;
            dentro.y = RaioRodas; // encosta no chão
            t.position = raiz.TransformPoint(dentro);
            // 0.8 / 0.51 ≈ 1.57.
            t.localScale = Vector3.one * (RaioRodas / RaioRodaDoJogo);

            // O desenho da roda e do aro passa a ser filho da roda física.
            modeloRoda.SetParent(t, true);
            modeloAro.SetParent(t, true);
            // Reparenting keeps the world pose; the local scale is then replaced so the part's
            // radius ends at RaioRodas, and the part is centred on the hub.
            modeloRoda.localScale = Vector3.one * (RaioRodaDoJogo / raio);
            modeloAro.localScale = Vector3.one * (RaioRodaDoJogo / raio);
            modeloRoda.localPosition = Vector3.zero;
            modeloAro.localPosition = Vector3.zero;
            Material madeira = Materiais.MadeiraEscura();
            if (madeira != null)
            {
                foreach (Renderer r in t.GetComponentsInChildren<Renderer>(true))
                {
                    r.sharedMaterials = Enumerable.Repeat(madeira, r.sharedMaterials.Length).ToArray();
                }
            }
            else
            {
                Materiais.Aplicar(t.gameObject);
            }
            // Liga as juntas de cada roda ao corpo da carroça.
            foreach (Joint j in t.GetComponents<Joint>())
            {
                // Each joint, including those copied into Wheel3/Wheel4, is attached to the cart
                // body. With manual anchors, the connected anchor is recomputed from the wheel's
                // moved position.
                j.connectedBody = rbCarroca;
                if (!j.autoConfigureConnectedAnchor)
                {
                    j.connectedAnchor = raiz.InverseTransformPoint(
                        t.TransformPoint(j.anchor));
                }
            }
        }
        // All four wheel bodies are listed, even those whose model part was not found, because the
        // loop above does not filter rodas; only wheels without a Rigidbody are dropped.
        vagon.m_wheels = rodas.Select(r => r.t.GetComponent<Rigidbody>()).Where(x => x != null).ToArray();

        // --- colisão em caixas no lugar dos colisores originais ---
        Transform colisores = carroceria.Find("colliders");
        if (colisores != null)
        {
            // The original colliders are replaced by five boxes on the "vehicle" layer.
            foreach (Transform c in colisores.Cast<Transform>().ToList())
            {
                Object.DestroyImmediate(c.gameObject);
            }
            int camada = LayerMask.NameToLayer("vehicle");
            // centro and tamanho are root-local; the centre is lifted by Elevacao and the box
            // turns with the root. For example, piso V(0, 0.78, 0) is centred at y 0.975 + 0.25 =
            // 1.225 with size 1.875 × 0.1125 × 3.5.
            void Caixa(string nome, Vector3 centro, Vector3 tamanho)
            {
                var go = new GameObject(nome);
                go.transform.SetParent(colisores, false);
                go.transform.position = raiz.TransformPoint(centro + Vector3.up * Elevacao);
                go.transform.rotation = raiz.rotation;
                go.layer = camada;
                go.AddComponent<BoxCollider>().size = tamanho;
            }
            // piso, laterais, fundo, frente
            Caixa("piso", V(0f, 0.78f, 0f), V(1.5f, 0.09f, 2.8f));
            Caixa("lado_d", V(0.76f, 1.05f, 0f), V(0.07f, 0.6f, 2.8f));
            Caixa("lado_e", V(-0.76f, 1.05f, 0f), V(0.07f, 0.6f, 2.8f));
            Caixa("fundo", V(0f, 1.05f, -1.4f), V(1.6f, 0.6f, 0.07f));
            Caixa("frente", V(0f, 0.9f, 1.4f), V(1.6f, 0.3f, 0.07f));
        }
        var boxOriginal = carroceria.GetComponent<BoxCollider>();
        if (boxOriginal != null)
        {
            // The body box becomes 2.0 × 1.0 × 3.5, centred at root height 1.25 + 0.25 = 1.5 and
            // converted into the body's own space.
            boxOriginal.size = V(1.6f, RaioRodas, 2.8f);
            boxOriginal.center = carroceria.InverseTransformPoint(raiz.TransformPoint(V(0f, 1f, 0f) + Vector3.up * Elevacao));
        }

        // O Container é alinhado com a caçamba nova.
        Transform container = raiz.Find("Container");
        if (container != null)
        {
            container.position = raiz.TransformPoint(V(0f, 1f, 0f) + Vector3.up * Elevacao);
            // 0.9 × 0.775 × 1.75, placed around the same 1.5 height as the body box.
            container.localScale = new Vector3(0.72f, ModeloTraseira, 1.4f) * Escala;
        }
        Transform load = raiz.Find("load");
        if (load != null)
        {
            float pisoY = 1.26875f;
            load.localScale = Vector3.one * Escala;
            // The load point sits at y 1.26875 + 0.5875 = 1.85625 and z 1.0875 in root-local
            // units; its children are deactivated.
            load.localPosition = new Vector3(0f, pisoY + 0.5875f, 1.0875f);
            foreach (Transform pontoDeArrastar in load)
            {
                pontoDeArrastar.gameObject.SetActive(false);
            }
        }
        // O engate vai para o ponto de atrelar do modelo.
        Transform pontoDoModelo = Achar("Carroca_PontoAtrelar");
        Transform engate = raiz.Find("AttachPoint");
        if (pontoDoModelo != null && engate != null)
        {
            // The hitch takes the model's point plus Elevacao, matching the lift given to the
            // visual copies, since fonte itself was not lifted; the line anchors go 1.75 × 1.25 =
            // 2.1875 to each side.
            engate.position = pontoDoModelo.position + raiz.up * Elevacao;
            Transform l0 = raiz.Find("LineAttach0");
            Transform l1 = raiz.Find("LineAttach1");
            if (l0 != null) l0.position = engate.position + raiz.right * 1.75f * Escala;
            if (l1 != null) l1.position = engate.position - raiz.right * 1.75f * Escala;
        }
        else
        {
            Plugin.Log.LogWarning("Ponto de atrelar nao encontrado; engate da carroca do lox ficou na posicao da Cart original.");
        }

        if (engate != null)
        {
            // na is the hitch in root space. The two entries mirror it 2.1875 to the right and
            // left with size 0.5 × 0.5 × 1.125, the same offsets the line anchors got above.
            Vector3 na = raiz.InverseTransformPoint(engate.position);
            CarrocaAtrelavel.Configurar(
                piece, engate, new[] { "Lox" }, "lox",
                Elevacao, 4.5f, -1f, 0.5625f, 1f,
                raiz.Find("LineAttach0"), raiz.Find("LineAttach1"),
                1.3f,
                new[] {
                    (na + Vector3.right * 1.75f * Escala, new Vector3(0.4f, 0.4f, 0.9f) * Escala),
                    (na - Vector3.right * 1.75f * Escala, new Vector3(0.4f, 0.4f, 0.9f) * Escala),
                });
        }

        // This runs last because the wheel parts and the hitch point were read from fonte; the
        // wheel parts survive because they were reparented onto the wheels.
        Object.DestroyImmediate(fonte);
        piece.AddComponent<DiagCarroca>();

        // Needs four wheels, where the boar cart needs two.
        var piece_cfg = new PieceConfig
        {
            Name = "Carroça (lox)",
            Description = "Carroça grande de 4 rodas, com varais em curva para um lox. Aproxime um lox domado e use (E) os varais para atrelar; use de novo para desatrelar. Também pode ser puxada por jogadores. Versão de teste: as rodas não esterçam.",
            Icon = Plugin.Icone("icone_carroca_lox"),
            PieceTable = "Hammer",
            Category = "Misc",
            CraftingStation = "MV_Bancada_Carroca",
            Requirements = new[]
            {
                new RequirementConfig("MV_RodaCarroca", 4, 0, true),
                new RequirementConfig("MV_CacambaCarroca", 1, 0, true),
                new RequirementConfig("MV_VaraisCarroca", 1, 0, true),
            },
        };
        Jotunn.Managers.PieceManager.Instance.AddPiece(new CustomPiece(piece, true, piece_cfg));
    }
}
