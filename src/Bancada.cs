/*
 * Builds a crafting-station piece by cloning the game's workbench and swapping the model under
 * each of its New, Worn and Broken state folders for a copy of a bundled visual. The box collider
 * and roof-check point are then refitted to the local bounds that Materiais.LimitesLocais
 * computes, and the piece is registered on the Hammer. Nothing is registered if the bundle lacks
 * the visual.
 */
using System.Linq;
using global::Jotunn.Configs;
using global::Jotunn.Managers;
using UnityEngine;

namespace Montarias;

internal static class Bancada
{
	public const string Nome = "MV_Bancada_Carroca";

	private const string Visual = "MV_Bancada_Visual";

	public static void Registrar()
	{
		GameObject visual = Plugin.Bundle != null ? Plugin.Bundle.LoadAsset<GameObject>(Visual) : null;
		if (visual == null)
		{
			Plugin.Log.LogError("Prefab " + Visual + " nao esta no bundle.");
			return;
		}
		// The clone carries the workbench's components and children, which the later steps look up
		// by name and adjust.
		GameObject bancada = PrefabManager.Instance.CreateClonedPrefab(Nome, "piece_workbench");
		foreach (string childName in new[] { "floor_2x2_snow", "WorkbenchBroken_Destruction" })
		{
			Transform filho = bancada.transform.Find(childName);
			if (filho != null)
			{
				Object.DestroyImmediate(filho.gameObject);
			}
		}
		GameObject primeiroVisual = null;
		foreach (string estado in new[] { "New", "Worn", "Broken" })
		{
			Transform pasta = bancada.transform.Find(estado);
			if (pasta == null)
			{
				Plugin.Log.LogWarning("Estado " + estado + " nao encontrado na bancada.");
				continue;
			}
			// Children are copied to an array first, because destroying them while enumerating the
			// transform would change the collection being walked.
			Transform[] filhos = pasta.Cast<Transform>().ToArray();
			foreach (Transform filho in filhos)
			{
				Object.DestroyImmediate(filho.gameObject);
			}
			GameObject copia = Object.Instantiate(visual, pasta, false);
			copia.name = "Visual";
			// Colliders are stripped from each copy so the visual adds none of its own; the
			// existing box collider is resized instead.
			Collider[] colisores = copia.GetComponentsInChildren<Collider>(true);
			foreach (Collider colisor in colisores)
			{
				Object.DestroyImmediate(colisor);
			}
			Materiais.Aplicar(copia);
			if (primeiroVisual == null)
			{
				primeiroVisual = copia;
			}
		}
		WearNTear desgaste = bancada.GetComponent<WearNTear>();
		if (desgaste != null)
		{
			// With auto fragments off and no fragment roots, WearNTear has no model parts to break
			// into.
			desgaste.m_autoCreateFragments = false;
			desgaste.m_fragmentRoots = new GameObject[0];
		}
		if (primeiroVisual != null)
		{
			// Bounds are taken over the whole clone after all visuals are placed, so the box
			// matches their combined extent.
			Bounds limites = Materiais.LimitesLocais(bancada);
			BoxCollider caixa = bancada.transform.Find("collider")?.GetComponent<BoxCollider>();
			if (caixa != null)
			{
				caixa.size = limites.size;
				caixa.center = limites.center;
			}
			Transform pontoTelhado = bancada.transform.Find("roof_check_pint");
			if (pontoTelhado != null)
			{
				// The roof-check point goes 0.1 m above the top of the bounds, centred
				// horizontally.
				pontoTelhado.localPosition = new Vector3(limites.center.x, limites.max.y + 0.1f, limites.center.z);
			}
			Plugin.Log.LogInfo($"Bancada: tamanho {limites.size} centro {limites.center}");
		}
		CraftingStation estacao = bancada.GetComponent<CraftingStation>();
		if (estacao != null)
		{
			estacao.m_name = "Bancada de Carroças";
			estacao.m_craftRequireRoof = false;
		}
		// Placing it needs a nearby standard workbench plus 20 Wood and 10 BronzeNails.
		PieceConfig pieceBancada = new PieceConfig
		{
			Name = "Bancada de Carroças",
			Description = "Fabrique rodas, caçambas e varais para montar carroças.",
			Icon = Plugin.Icone("icone_bancada"),
			PieceTable = "Hammer",
			Category = "Crafting",
			CraftingStation = "piece_workbench",
			Requirements = new RequirementConfig[2]
			{
				new RequirementConfig("Wood", 20, 0, true),
				new RequirementConfig("BronzeNails", 10, 0, true)
			}
		};
		PieceManager.Instance.AddPiece(new global::Jotunn.Entities.CustomPiece(bancada, true, pieceBancada));
	}
}
