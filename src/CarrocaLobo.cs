/*
 * Builds and registers a two-wheel cart piece for one wolf by cloning the game's "Cart" prefab and
 * reshaping it around a visual from Plugin.Bundle. A temporary "_quadro" transform carries the
 * scale and tilt, so model-space points can be placed through it. The clone gets the visual in
 * each wear variant, the model's wheels moved onto the Cart's wheel hubs with rescaled joints, new
 * box colliders, and moved Container, load and hitch points. It is then configured through
 * CarrocaAtrelavel for "Wolf", and the temporaries are destroyed. A missing bundle asset, Cart
 * part or wheel hub logs an error and returns before the piece is added.
 */
using System.Linq;
using UnityEngine;

namespace Montarias
{
    /// <summary>Carroca pequena de 2 rodas para um lobo: COPIA do prefab Cart
    /// com o visual trocado e alcance proprio para lobos.</summary>
    internal static class CarrocaLobo
    {
        public const string Nome = "MV_Carroca_Lobo";
        private const string Visual = "MV_Carroca_Lobo_Visual";

        private const float Escala = 0.75f;
        /// <summary>
        /// Axle point in model coordinates; scaled by Escala, it is the pivot of the frame's tilt.
        /// </summary>
        private static readonly Vector3 EixoModelo = new Vector3(0f, 0.55f, -2.36f);
        private const float RaioRodaDoJogo = 0.51f;
        private const float RaioRodaModelo = 0.55f;
        /// <summary>
        /// Degrees about the root's right axis; the frame turns by the negative of this.
        /// </summary>
        private const float Inclinacao = 13.25f;

        public static void Registrar()
        {
            var bundle = Plugin.Bundle;
            GameObject? visual = bundle != null ? bundle.LoadAsset<GameObject>(Visual) : null;
            if (visual == null) { Plugin.Log.LogError("Prefab " + Visual + " nao esta no bundle."); return; }

            var clone = Jotunn.Managers.PrefabManager.Instance.CreateClonedPrefab(Nome, "Cart");
            var raiz = clone.transform;
            var rb = clone.GetComponent<Rigidbody>();
            var vagon = clone.GetComponent<Vagon>();
            var carroceria = raiz.Find("Vagon");
            if (carroceria == null || vagon == null || rb == null)
            {
                Plugin.Log.LogError("Estrutura inesperada da Cart; carroca do lobo nao registrada.");
                return;
            }

            // LOD da Cart arrastaria o visual pequeno para os objetos ao redor
            var lod = clone.GetComponent<LODGroup>();
            // DestroyImmediate removes the component at once, so later lookups on the prefab no
            // longer find it.
            if (lod != null) Object.DestroyImmediate(lod);

            // Quadro escala + inclinacao em torno do eixo do modelo.
            var quadro = new GameObject("_quadro").transform;
            // Parenting without keeping world position puts the frame at the root's origin and
            // rotation before it is scaled and tilted.
            quadro.SetParent(raiz, false);
            quadro.localScale = Vector3.one * Escala;
            quadro.RotateAround(raiz.TransformPoint(EixoModelo * Escala), raiz.right, -Inclinacao);
            // Extra local turn of +Inclinacao about X, used for the bed colliders, Container and
            // load.
            var inclinada = Quaternion.Euler(Inclinacao, 0f, 0f);
            // (modelo -> mundo -> raiz) devolve a RAIZ.
            Vector3 Local(Vector3 pModelo) => raiz.InverseTransformPoint(quadro.TransformPoint(pModelo));
            // a peca nasce ONDE ESTA o quadro, com a mesma escala
            void PorNoQuadro(Transform t)
            {
                t.SetPositionAndRotation(quadro.position, quadro.rotation);
                t.localScale = Vector3.one * Escala;
            }

            // This copy exists only to supply wheel transforms for the hubs. It is destroyed near
            // the end, after its wheels are reparented.
            var fonte = Object.Instantiate(visual, raiz, false);
            fonte.name = "_fonte";
            PorNoQuadro(fonte.transform);
            var rodasDoLobo = fonte.GetComponentsInChildren<Transform>(true)
                .Where(t => t.name.StartsWith("Lobo_Roda_")).ToList();

            // visual das tres variacoes (new/worn/broken)
            foreach (var nome in new[] { "new", "worn", "broken" })
            {
                var pasta = carroceria.Find(nome);
                if (pasta == null) continue;
                // The children are copied with ToList first, so destroying them does not change
                // the collection being walked.
                foreach (Transform filho in pasta.Cast<Transform>().ToList())
                    Object.DestroyImmediate(filho.gameObject);
                var vis = Object.Instantiate(visual, pasta, false);
                vis.name = "Visual";
                PorNoQuadro(vis.transform);
                // as rodas do lobo vao para os eixos; nao ficam paradas no visual
                foreach (var t in vis.GetComponentsInChildren<Transform>(true)
                                     .Where(x => x.name.StartsWith("Lobo_Roda_")).ToList())
                    if (t != null) Object.DestroyImmediate(t.gameObject);
                // Visual copies keep no colliders; the boxes built below handle collision.
                foreach (var c in vis.GetComponentsInChildren<Collider>(true))
                    Object.DestroyImmediate(c);
                Materiais.Aplicar(vis);
            }

            // as rodas da Cart recebem as rodas do lobo
            var wheel1 = raiz.Find("Wheel1");
            var wheel2 = raiz.Find("Wheel2");
            // Returning here leaves the visual changes on the clone but adds no piece.
            if (wheel1 == null || wheel2 == null) { Plugin.Log.LogError("Rodas da Cart nao encontradas."); return; }
            // a roda do jogo perde o proprio visual
            foreach (var roda in new[] { wheel1, wheel2 })
            {
                var rende = roda.GetComponent<MeshRenderer>();
                if (rende != null) Object.DestroyImmediate(rende);
                var caps = roda.Find("default");
                if (caps != null) Object.DestroyImmediate(caps.gameObject);
            }

            // The two hubs are turned to opposite headings about Y.
            wheel1.localRotation = Quaternion.Euler(0f, 270f, 0f);
            wheel2.localRotation = Quaternion.Euler(0f, 90f, 0f);
            // raio do jogo 51 cm; raio da malha 55 cm x 3/4
            float reduzir = RaioRodaModelo * Escala;
            foreach (var t in rodasDoLobo)
            {
                // Wheels at x ≥ 0 in root space go to Wheel1, the rest to Wheel2.
                var cubo = raiz.InverseTransformPoint(t.position).x >= 0f ? wheel1 : wheel2;
                cubo.position = t.position;
                cubo.localScale = Vector3.one * (reduzir / RaioRodaDoJogo);
                // Reparenting keeps the wheel's world rotation; its scale and position are then
                // reset so it sits on the hub's center.
                t.SetParent(cubo, true);
                t.localScale = Vector3.one * (RaioRodaDoJogo / RaioRodaModelo);
                t.localPosition = Vector3.zero;
                // a roda do lobo recebe a madeira escura
                var madeira2 = Materiais.MadeiraEscura();
                if (madeira2 != null)
                    foreach (var rend in t.GetComponentsInChildren<Renderer>(true))
                        rend.sharedMaterials = Enumerable.Repeat(madeira2, rend.sharedMaterials.Length).ToArray();
            }

            // as juntas seguem as rodas na nova posicao
            foreach (var cubo in new[] { wheel1, wheel2 })
                foreach (var junta in cubo.GetComponents<Joint>())
                {
                    // connectedAnchor is in the connected body's space, so the hub's anchor point
                    // is re-expressed in the root's space after the hub moved.
                    junta.connectedBody = rb;
                    if (!junta.autoConfigureConnectedAnchor)
                        junta.connectedAnchor = raiz.InverseTransformPoint(cubo.TransformPoint(junta.anchor));
                }

            // Only hubs that have a Rigidbody are kept as wheels.
            vagon.m_wheels = new[] { wheel1.GetComponent<Rigidbody>(), wheel2.GetComponent<Rigidbody>() }
                .Where(x => x != null).ToArray();

            // ---------------------------------------------------------------- Colliders
            // TROCADOS pelos da carroca pequena.
            var antigoC = carroceria.Find("colliders");
            if (antigoC != null)
            {
                foreach (var filho in antigoC.Cast<Transform>().ToList())
                    Object.DestroyImmediate(filho.gameObject);
                int camada = LayerMask.NameToLayer("vehicle");
                var modelo = new GameObject("modelo").transform;
                void Caixa(string n, Vector3 centro, Vector3 tamanho, bool daCacamba)
                {
                    var go = new GameObject(n);
                    go.transform.SetParent(modelo, false);
                    go.transform.localPosition = centro;
                    go.transform.localRotation = daCacamba ? inclinada : Quaternion.identity;
                    go.layer = camada;
                    go.AddComponent<BoxCollider>().size = tamanho;
                }
                // The holder takes the frame's pose, so each Caixa center and size is given in
                // model coordinates and shrinks by Escala.
                modelo.SetParent(antigoC, false);
                PorNoQuadro(modelo);
                Caixa("piso", new Vector3(0.0f, RaioRodaDoJogo, -1.82f), new Vector3(1.42f, 0.08f, 2.66f), true);
                Caixa("lado_d", new Vector3(0.69f, 0.9f, -1.75f), new Vector3(0.08f, 0.8f, 2.66f), true);
                Caixa("lado_e", new Vector3(-0.69f, 0.9f, -1.75f), new Vector3(0.08f, 0.8f, 2.66f), true);
                Caixa("fundo", new Vector3(0.00f, 1.0f, -2.95f), new Vector3(1.4f, 0.55f, 0.08f), true);
                Caixa("frente", new Vector3(0.00f, 0.40f, -0.17f), new Vector3(1.4f, 0.35f, 0.08f), true);
                // The two tip boxes have daCacamba false, so they get no extra turn and follow
                // only the frame.
                Caixa("ponta_d", new Vector3(0.7f, 0.06f, 0.75f), new Vector3(0.1f, 0.12f, 0.3f), false);
                Caixa("ponta_e", new Vector3(-0.7f, 0.06f, 0.75f), new Vector3(0.1f, 0.12f, 0.3f), false);
            }
            var boxAntigo = carroceria.GetComponent<BoxCollider>();
            if (boxAntigo != null)
            {
                // This collider is not under the frame, so the scale is applied by hand, giving
                // 1.125 × 0.675 × 2.1. The center is converted from model space into carroceria's
                // space.
                boxAntigo.size = new Vector3(1.5f, 0.9f, 2.8f) * Escala;
                // Running the center through quadro makes it follow the frame's scale and tilt,
                // even though the box itself stays on carroceria.
                boxAntigo.center = carroceria.InverseTransformPoint(quadro.TransformPoint(
                    new Vector3(0.00f, 0.85f, -1.6f)));
            }

            // Container e load: inclinados segundo a cacamba inclinada.
            Vector3 centroDaCacamba = new Vector3(0f, RaioRodaModelo, -1.6f);
            var container = raiz.Find("Container");
            if (container != null)
            {
                container.SetPositionAndRotation(
                    quadro.TransformPoint(centroDaCacamba + inclinada * new Vector3(0f, 0.30f, 0f)),
                    quadro.rotation * inclinada);
                // Scale is set locally and does not inherit the frame's scale.
                container.localScale = new Vector3(0.72f, 0.62f, 1.33f) * Escala;
            }
            var load = raiz.Find("load");
            if (load != null)
            {
                load.SetPositionAndRotation(
                    quadro.TransformPoint(centroDaCacamba + inclinada * new Vector3(0f, 0.47f, 0.87f)),
                    quadro.rotation * inclinada);
                load.localScale = Vector3.one * Escala;
                // Every child of load is deactivated.
                foreach (Transform f in load)
                    f.gameObject.SetActive(false);
            }

            // ---------------------------------------------------------------- varais
            var attach = raiz.Find("AttachPoint");
            var pontaDireita = raiz.Find("LineAttach0");
            var pontaEsquerda = raiz.Find("LineAttach1");
            if (pontaDireita != null) pontaDireita.position = quadro.TransformPoint(new Vector3(0.7f, 0.12f, 0.75f));
            if (pontaEsquerda != null) pontaEsquerda.position = quadro.TransformPoint(new Vector3(-0.7f, 0.12f, 0.75f));
            if (attach != null)
            {
                attach.position = quadro.TransformPoint(new Vector3(0f, 0.12f, 0.45f));
                var engate = new Vector3(0.35f, 0.45f, 0.8f);
                // The hitch points are converted to root space with Local while the frame still
                // exists. Both sides share the same engate vector.
                CarrocaAtrelavel.Configurar(clone, attach, new[] { "Wolf" }, "lobo",
                    0.35f, 5f, -1f, float.NaN, 4f,
                    pontaDireita, pontaEsquerda,
                    0.50f,
                    new[] { (Local(new Vector3(0.7f, 0.12f, 0.5f)), engate),
                            (Local(new Vector3(-0.7f, 0.12f, 0.5f)), engate) });
            }

            clone.AddComponent<DiagCarroca>();
            // By now its wheels have moved to the hubs, so they survive this destroy.
            Object.DestroyImmediate(fonte); // sobrou da troca de visuais
            // The frame is destroyed last, since every placement above reads its transform.
            Object.DestroyImmediate(quadro.gameObject);

            // The piece is registered for the Hammer, needing two MV_RodaCarroca, one
            // MV_CacambaCarroca and one MV_VaraisCarroca, each with recover set to true.
            Jotunn.Managers.PieceManager.Instance.AddPiece(new Jotunn.Entities.CustomPiece(clone, true,
                new Jotunn.Configs.PieceConfig
                {
                    Name = "Carroça (lobo)",
                    Description =
                        "Carroça leve de 2 rodas com varais para um lobo. Aproxime um lobo domado e use (E) os " +
                        "varais para atrelar; use de novo para desatrelar. Também pode ser puxada por jogadores.",
                    PieceTable = "Hammer",
                    Category = "Misc",
                    CraftingStation = "MV_Bancada_Carroca",
                    Requirements = new[]
                    {
                        new Jotunn.Configs.RequirementConfig("MV_RodaCarroca", 2, 0, true),
                        new Jotunn.Configs.RequirementConfig("MV_CacambaCarroca", 1, 0, true),
                        new Jotunn.Configs.RequirementConfig("MV_VaraisCarroca", 1, 0, true)
                    }
                }));
        }
    }
}
