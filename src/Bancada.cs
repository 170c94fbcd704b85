using System.Linq;
using global::Jotunn.Configs;
using global::Jotunn.Managers;
using UnityEngine;

namespace Montarias;

/// <summary>
/// Clones the vanilla workbench and replaces its visuals with the bundle model, keeping its
/// crafting station and wear behaviour.
/// </summary>
internal static class Bancada
{
	public const string Nome = "MV_Bancada_Carroca";

	private const string Visual = "MV_Bancada_Visual";

	public static void Registrar()
	{
		// Without the bundle model, nothing is registered.
		GameObject val = (((Object)(object)Plugin.Bundle != (Object)null) ? Plugin.Bundle.LoadAsset<GameObject>("MV_Bancada_Visual") : null);
		if ((Object)(object)val == (Object)null)
		{
			Plugin.Log.LogError((object)"Prefab MV_Bancada_Visual nao esta no bundle.");
			return;
		}
		GameObject val2 = PrefabManager.Instance.CreateClonedPrefab("MV_Bancada_Carroca", "piece_workbench");
		string[] array = new string[2] { "floor_2x2_snow", "WorkbenchBroken_Destruction" };
		foreach (string childName in array)
		{
			Transform val3 = val2.transform.Find(childName);
			if ((Object)(object)val3 != (Object)null)
			{
				Object.DestroyImmediate((Object)(object)((Component)val3).gameObject);
			}
		}
		GameObject val4 = null;
		string[] array2 = new string[3] { "New", "Worn", "Broken" };
		foreach (string childName2 in array2)
		{
			Transform val5 = val2.transform.Find(childName2);
			if ((Object)(object)val5 == (Object)null)
			{
				Plugin.Log.LogWarning((object)("Estado " + childName2 + " nao encontrado na bancada."));
				continue;
			}
			// Copies the children into an array first, because destroying them while iterating the
			// transform would skip some.
			Transform[] array3 = Enumerable.ToList(Enumerable.Cast<Transform>(val5)).ToArray();
			foreach (Transform val6 in array3)
			{
				Object.DestroyImmediate((Object)(object)((Component)val6).gameObject);
			}
			// Each wear state gets its own copy of the model. A missing state is only logged.
			GameObject val7 = Object.Instantiate<GameObject>(val, val5, false);
			((Object)val7).name = "Visual";
			// The visual copies keep no colliders. The piece's "collider" box, resized below,
			// handles collision instead.
			Collider[] componentsInChildren = val7.GetComponentsInChildren<Collider>(true);
			foreach (Collider val8 in componentsInChildren)
			{
				Object.DestroyImmediate((Object)(object)val8);
			}
			Materiais.Aplicar(val7);
			if ((Object)(object)val4 == (Object)null)
			{
				val4 = val7;
			}
		}
		WearNTear component = val2.GetComponent<WearNTear>();
		if ((Object)(object)component != (Object)null)
		{
			// Destroying the piece creates no fragments.
			component.m_autoCreateFragments = false;
			component.m_fragmentRoots = new GameObject[0];
		}
		if ((Object)(object)val4 != (Object)null)
		{
			// The collider and the roof check point follow the new model's bounds, but only if at
			// least one visual was added. The roof check point is placed 0.1 above the top.
			Bounds val9 = Materiais.LimitesLocais(val2);
			BoxCollider val10 = val2.transform.Find("collider")?.GetComponent<BoxCollider>();
			if ((Object)(object)val10 != (Object)null)
			{
				val10.size = val9.size;
				val10.center = val9.center;
			}
			Transform val11 = val2.transform.Find("roof_check_pint");
			if ((Object)(object)val11 != (Object)null)
			{
				val11.localPosition = new Vector3(val9.center.x, val9.max.y + 0.1f, val9.center.z);
			}
			Plugin.Log.LogInfo((object)$"Bancada: tamanho {val9.size} centro {val9.center}");
		}
		CraftingStation component2 = val2.GetComponent<CraftingStation>();
		if ((Object)(object)component2 != (Object)null)
		{
			component2.m_name = "Bancada de Carroças";
			// Crafting at this bench does not need a roof.
			component2.m_craftRequireRoof = false;
		}
		PieceConfig cartConfig = new PieceConfig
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
		PieceManager.Instance.AddPiece(new global::Jotunn.Entities.CustomPiece(val2, true, cartConfig));
	}
}
