/*
 * Hitches a tamed animal to a cart's rigidbody with a ConfigurableJoint and keeps the pairing
 * consistent until it ends. Configurar adds the component, a rope renderer and box areas whose
 * PontoAtrelarInteracao lets a player call ProcurarAnimal and Atrelar, or Desatrelar. While
 * hitched, the animal's run speed is capped, cart and animal collisions are ignored, and Update
 * lines carts into a queue: an animal whose player is already led by an earlier cart follows a
 * point behind that cart. The static Ocupados and Ativas are shared by all carts, and Desatrelar
 * undoes the changes on unhitch, break, death or destroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Montarias;

internal class CarrocaAtrelavel : MonoBehaviour
{
	/// <summary>
	/// Search radius in metres around the hitch point; also shown in the hover message when no
	/// animal is found.
	/// </summary>
	public const float Distancia = 12f;

	/// <summary>
	/// Prefab names accepted by ProcurarAnimal, compared with Utils.GetPrefabName.
	/// </summary>
	public string[] especies = new string[1] { "Lox" };

	public Transform ponto;

	public string nomeAnimal = "lox";

	/// <summary>
	/// Gap in metres between the hitch point and the animal, along the animal's back axis.
	/// </summary>
	public float folga = 0.25f;

	/// <summary>
	/// Cap on the animal's m_runSpeed while hitched; an original speed below it is kept.
	/// </summary>
	public float velocidadeMaxima = 4.5f;

	/// <summary>
	/// Height above the animal's origin for the joint; a negative value means the hitch point's own
	/// local height is used.
	/// </summary>
	public float alturaEngate = -1f;

	/// <summary>
	/// NaN leaves the rigidbody's centre of mass untouched.
	/// </summary>
	public float centroMassaY = float.NaN;

	public float escalaMassaCarroca = 1f;

	public Transform cordaA;

	public Transform cordaB;

	public LineRenderer corda;

	/// <summary>
	/// Forward offset from the animal's origin for the middle rope vertex.
	/// </summary>
	public float raioPeito = 0.5f;

	/// <summary>
	/// Distance in metres kept behind the rear of the cart ahead in the queue.
	/// </summary>
	private const float Espaco = 3f;

	/// <summary>
	/// Animals hitched to any cart, so one animal cannot be taken by two carts.
	/// </summary>
	private static readonly HashSet<Character> Ocupados = new HashSet<Character>();

	/// <summary>
	/// Hitched carts in hitch order; a cart looks for its queue leader only among earlier entries.
	/// </summary>
	private static readonly List<CarrocaAtrelavel> Ativas = new List<CarrocaAtrelavel>();

	/// <summary>
	/// Helper object the animal follows when queued behind another cart; created on demand.
	/// </summary>
	private GameObject _alvo;

	/// <summary>
	/// Player the animal was last seen following, used to group carts led by the same player and to
	/// restore the follow target.
	/// </summary>
	private GameObject _jogadorSeguido;

	private float _traseiraZ;

	/// <summary>
	/// Impact effect whose minimum velocity is raised while hitched; the original value is kept in
	/// _impactoVelMin and restored by Desatrelar.
	/// </summary>
	private ImpactEffect _impacto;

	private float _impactoVelMin;

	private Rigidbody _corpo;

	private ConfigurableJoint _junta;

	private Character _animal;

	private float _corridaOriginal;

	private float _arrastoOriginal;

	/// <summary>
	/// True only while both an animal and a joint are held; Unity's overloaded null check also
	/// treats destroyed objects as absent.
	/// </summary>
	public bool Atrelado
	{
		get
		{
			if ((Object)(object)_animal != (Object)null)
			{
				return (Object)(object)_junta != (Object)null;
			}
			return false;
		}
	}

	/// <summary>
	/// Adds and fills the component, creates a hidden three-point world-space rope that copies the
	/// look of any LineRenderer on the cart, and adds one box collider per area tuple, each with a
	/// PontoAtrelarInteracao pointing back to this component.
	/// </summary>
	public static CarrocaAtrelavel Configurar(GameObject carroca, Transform ponto, string[] especies, string nomeAnimal, float folga, float velocidadeMaxima, float alturaEngate, float centroMassaY, float escalaMassa, Transform cordaA, Transform cordaB, float raioPeito, params (Vector3 pos, Vector3 tamanho)[] areas)
	{
		CarrocaAtrelavel carrocaAtrelavel = carroca.AddComponent<CarrocaAtrelavel>();
		carrocaAtrelavel.cordaA = cordaA;
		carrocaAtrelavel.cordaB = cordaB;
		carrocaAtrelavel.raioPeito = raioPeito;
		LineRenderer component = carroca.GetComponent<LineRenderer>();
		GameObject val = new GameObject("CordaAnimal");
		val.transform.SetParent(carroca.transform, false);
		LineRenderer val2 = val.AddComponent<LineRenderer>();
		if ((Object)(object)component != (Object)null)
		{
			((Renderer)val2).sharedMaterials = ((Renderer)component).sharedMaterials;
			val2.widthMultiplier = component.widthMultiplier;
			val2.widthCurve = component.widthCurve;
			val2.textureMode = component.textureMode;
			val2.numCapVertices = component.numCapVertices;
			((Renderer)val2).shadowCastingMode = ((Renderer)component).shadowCastingMode;
		}
		else
		{
			val2.widthMultiplier = 0.05f;
		}
		val2.useWorldSpace = true;
		val2.positionCount = 3;
		((Renderer)val2).enabled = false;
		carrocaAtrelavel.corda = val2;
		carrocaAtrelavel.ponto = ponto;
		carrocaAtrelavel.especies = especies;
		carrocaAtrelavel.nomeAnimal = nomeAnimal;
		carrocaAtrelavel.folga = folga;
		carrocaAtrelavel.velocidadeMaxima = velocidadeMaxima;
		carrocaAtrelavel.alturaEngate = alturaEngate;
		carrocaAtrelavel.centroMassaY = centroMassaY;
		carrocaAtrelavel.escalaMassaCarroca = escalaMassa;
		// Falls back to the cart's own layer when no piece_nonsolid layer exists.
		int num = LayerMask.NameToLayer("piece_nonsolid");
		if (num < 0)
		{
			num = carroca.layer;
		}
		int num2 = 0;
		foreach (var (pos, tamanho) in areas)
		{
			// Areas are named Atrelar_0, Atrelar_1 and so on, in the order given.
			GameObject val3 = new GameObject($"Atrelar_{num2++}");
			val3.transform.SetParent(carroca.transform, false);
			val3.transform.localPosition = pos;
			val3.layer = num;
			val3.AddComponent<BoxCollider>().size = tamanho;
			val3.AddComponent<PontoAtrelarInteracao>().carroca = carrocaAtrelavel;
		}
		return carrocaAtrelavel;
	}

	private void Awake()
	{
		// Atrelar refuses to hitch while this cached rigidbody is null.
		_corpo = GetComponent<Rigidbody>();
		if ((Object)(object)_corpo != (Object)null && !float.IsNaN(centroMassaY))
		{
			_corpo.centerOfMass = new Vector3(0f, centroMassaY, 0f);
		}
	}

	/// <summary>
	/// Returns the nearest living tamed character of an accepted species within Distancia of the
	/// hitch point that no cart holds, or null; also null when the hitch point is missing.
	/// </summary>
	public Character ProcurarAnimal()
	{
		if ((Object)(object)ponto == (Object)null)
		{
			return null;
		}
		Vector3 p = ponto.position;
		return (from c in Character.GetAllCharacters()
			where (Object)(object)c != (Object)null && !c.IsDead() && c.IsTamed() && !Ocupados.Contains(c) && especies.Contains(Utils.GetPrefabName(((Component)c).gameObject))
			where Vector3.Distance(((Component)c).transform.position, p) < Distancia
			orderby Vector3.Distance(((Component)c).transform.position, p)
			select c).FirstOrDefault();
	}

	/// <summary>
	/// Returns false with nothing changed when already hitched or when the animal, cart rigidbody,
	/// hitch point or animal rigidbody is missing.
	/// </summary>
	public bool Atrelar(Character animal)
	{
		if (Atrelado || animal == null || _corpo == null || ponto == null)
		{
			return false;
		}
		Rigidbody corpoAnimal = animal.GetComponent<Rigidbody>();
		if (corpoAnimal == null)
		{
			return false;
		}
		Vector3 pontoLocal = transform.InverseTransformPoint(ponto.position);
		float altura = alturaEngate >= 0f ? alturaEngate : pontoLocal.y;
		// Moves the cart so that its hitch point sits folga behind the animal and altura above it,
		// turned only by the animal's yaw so the animal's tilt is not copied. Example: a hitch
		// point at local z 2 with folga 0.25 puts the cart origin 2.25 m behind the animal.
		Quaternion giro = Quaternion.Euler(0f, animal.transform.eulerAngles.y, 0f);
		Vector3 deslocamento = giro * new Vector3(pontoLocal.x, pontoLocal.y - altura, pontoLocal.z + folga);
		transform.SetPositionAndRotation(animal.transform.position - deslocamento, giro);
		// Pushes the moved transform to the physics engine before velocities are cleared and the
		// joint is created.
		Physics.SyncTransforms();
		// Clearing velocity on every child body stops the jump from carrying old motion into the
		// joint.
		foreach (Rigidbody corpo in GetComponentsInChildren<Rigidbody>())
		{
			corpo.velocity = Vector3.zero;
			corpo.angularVelocity = Vector3.zero;
		}
		// Position is locked at the hitch point; relative to the animal the cart turns freely
		// about the vertical axis, pitches within 30 degrees either way and rolls within 8
		// degrees.
		ConfigurableJoint junta = gameObject.AddComponent<ConfigurableJoint>();
		junta.connectedBody = corpoAnimal;
		junta.autoConfigureConnectedAnchor = false;
		junta.anchor = pontoLocal;
		// Mirrors the placement above: altura up and folga behind the animal's origin.
		junta.connectedAnchor = new Vector3(0f, altura, -folga);
		junta.xMotion = junta.yMotion = junta.zMotion = ConfigurableJointMotion.Locked;
		junta.axis = Vector3.right;
		junta.secondaryAxis = Vector3.up;
		junta.angularYMotion = ConfigurableJointMotion.Free;
		junta.angularXMotion = ConfigurableJointMotion.Limited;
		junta.lowAngularXLimit = new SoftJointLimit
		{
			limit = -30f
		};
		junta.highAngularXLimit = new SoftJointLimit
		{
			limit = 30f
		};
		junta.angularZMotion = ConfigurableJointMotion.Limited;
		junta.angularZLimit = new SoftJointLimit
		{
			limit = 8f
		};
		junta.massScale = escalaMassaCarroca;
		// If the joint does break, Update finds _junta gone and unhitches.
		junta.breakForce = 1000000f;
		junta.breakTorque = float.PositiveInfinity;
		_arrastoOriginal = _corpo.angularDrag;
		// Higher angular drag damps swinging while hitched; the saved value is restored by
		// Desatrelar.
		_corpo.angularDrag = 3f;
		_corridaOriginal = animal.m_runSpeed;
		animal.m_runSpeed = Mathf.Min(_corridaOriginal, velocidadeMaxima);
		_junta = junta;
		_animal = animal;
		Ocupados.Add(animal);
		_impacto = GetComponent<ImpactEffect>();
		if (_impacto != null)
		{
			_impactoVelMin = _impacto.m_minVelocity;
			// A 9999 threshold keeps impact effects from firing while hitched.
			_impacto.m_minVelocity = 9999f;
		}
		// Rear z in the cart's local space, used to place the queue point behind this cart.
		_traseiraZ = Materiais.LimitesLocais(gameObject).min.z;
		Ativas.Add(this);
		// Switches off collisions between this cart, its animal and every other active cart and
		// its animal.
		AjustarColisoes(ignorar: true);
		Plugin.Log.LogInfo($"{name} atrelada a {animal.name} ({Ativas.Count} na caravana)");
		return true;
	}

	/// <summary>
	/// Non-trigger colliders of the cart and its children, inactive ones included.
	/// </summary>
	private Collider[] MeusColisores()
	{
		return (from c in GetComponentsInChildren<Collider>(includeInactive: true)
			where (Object)(object)c != (Object)null && !c.isTrigger
			select c).ToArray();
	}

	private Collider[] ColisoresDoAnimal()
	{
		if (!((Object)(object)_animal != (Object)null))
		{
			return new Collider[0];
		}
		return ((Component)_animal).GetComponentsInChildren<Collider>(includeInactive: true).Where((Collider c) => (Object)(object)c != (Object)null).ToArray();
	}

	/// <summary>
	/// Applies the setting to every pair across the two arrays, skipping nulls and a collider
	/// paired with itself.
	/// </summary>
	private static void Ignorar(Collider[] a, Collider[] b, bool ignorar)
	{
		foreach (Collider val in a)
		{
			foreach (Collider val2 in b)
			{
				if ((Object)(object)val != (Object)null && (Object)(object)val2 != (Object)null && (Object)(object)val != (Object)(object)val2)
				{
					Physics.IgnoreCollision(val, val2, ignorar);
				}
			}
		}
	}

	/// <summary>
	/// Pairs this cart with its own animal, this cart with each other active cart and that cart's
	/// animal, and this animal with the other carts; animal-to-animal pairs are left alone.
	/// </summary>
	private void AjustarColisoes(bool ignorar)
	{
		Collider[] array = MeusColisores();
		Collider[] array2 = ColisoresDoAnimal();
		Ignorar(array, array2, ignorar);
		foreach (CarrocaAtrelavel ativa in Ativas)
		{
			if (!((Object)(object)ativa == (Object)null) && !((Object)(object)ativa == (Object)(object)this))
			{
				Collider[] array3 = ativa.MeusColisores();
				Ignorar(array, array3, ignorar);
				Ignorar(array, ativa.ColisoresDoAnimal(), ignorar);
				Ignorar(array2, array3, ignorar);
			}
		}
	}

	/// <summary>
	/// Acts only when the animal follows a player or this cart's queue point. The nearest earlier
	/// cart in Ativas whose animal follows the same player becomes the leader; with none, the
	/// animal is sent back to the player, otherwise _alvo is moved behind the leader and made the
	/// follow target.
	/// </summary>
	private void AtualizarFila()
	{
		MonsterAI component = ((Component)_animal).GetComponent<MonsterAI>();
		if ((Object)(object)component == (Object)null)
		{
			return;
		}
		GameObject followTarget = component.GetFollowTarget();
		if ((Object)(object)followTarget != (Object)null && ((Object)(object)followTarget == (Object)(object)_alvo || (Object)(object)followTarget.GetComponent<Player>() != (Object)null))
		{
			// The player is remembered only when the target is a player, not the queue point.
			if ((Object)(object)followTarget != (Object)(object)_alvo)
			{
				_jogadorSeguido = followTarget;
			}
			CarrocaAtrelavel carrocaAtrelavel = null;
			for (int num = Ativas.IndexOf(this) - 1; num >= 0; num--)
			{
				CarrocaAtrelavel carrocaAtrelavel2 = Ativas[num];
				if ((Object)(object)carrocaAtrelavel2 != (Object)null && carrocaAtrelavel2.Atrelado && (Object)(object)carrocaAtrelavel2._jogadorSeguido == (Object)(object)_jogadorSeguido)
				{
					carrocaAtrelavel = carrocaAtrelavel2;
					break;
				}
			}
			if ((Object)(object)carrocaAtrelavel == (Object)null)
			{
				if ((Object)(object)followTarget == (Object)(object)_alvo)
				{
					((BaseAI)component).SetFollowTarget(_jogadorSeguido);
				}
				return;
			}
			if ((Object)(object)_alvo == (Object)null)
			{
				_alvo = new GameObject(((Object)this).name + "_fila");
			}
			// Example: a leader rear at local z -2 gives a point 2 m behind its origin, and the
			// queue point sits 3 m further back along its forward axis, 5 m in all.
			Vector3 val = carrocaAtrelavel.transform.TransformPoint(new Vector3(0f, 0f, carrocaAtrelavel._traseiraZ));
			_alvo.transform.position = val - carrocaAtrelavel.transform.forward * Espaco;
			// The target is set only when it differs, so the call is not repeated every frame.
			if ((Object)(object)followTarget != (Object)(object)_alvo)
			{
				((BaseAI)component).SetFollowTarget(_alvo);
			}
		}
	}

	/// <summary>
	/// Reverses Atrelar; each step is guarded, so a call when not hitched, or a second call,
	/// changes nothing more.
	/// </summary>
	public void Desatrelar()
	{
		if (Ativas.Contains(this))
		{
			// Runs while _animal is still set, so the animal's colliders are included in the
			// restore.
			AjustarColisoes(ignorar: false);
			Ativas.Remove(this);
		}
		if ((Object)(object)_impacto != (Object)null)
		{
			_impacto.m_minVelocity = _impactoVelMin;
			_impacto = null;
		}
		if ((Object)(object)_animal != (Object)null && (Object)(object)_alvo != (Object)null)
		{
			MonsterAI component = ((Component)_animal).GetComponent<MonsterAI>();
			// Only a queue-point target is replaced, with the remembered player; a target set
			// elsewhere is kept.
			if ((Object)(object)component != (Object)null && (Object)(object)component.GetFollowTarget() == (Object)(object)_alvo)
			{
				((BaseAI)component).SetFollowTarget(_jogadorSeguido);
			}
		}
		if ((Object)(object)_alvo != (Object)null)
		{
			Object.Destroy((Object)(object)_alvo);
			_alvo = null;
		}
		_jogadorSeguido = null;
		if ((Object)(object)_junta != (Object)null)
		{
			// Destroy takes effect at frame end, so _junta is cleared explicitly below.
			Object.Destroy((Object)(object)_junta);
		}
		// Drag is restored only if an animal was hitched, because _arrastoOriginal is saved only
		// then. The animal may already be destroyed, so the reference itself is checked.
		if (_corpo != null && (object)_animal != null)
		{
			_corpo.angularDrag = _arrastoOriginal;
		}
		// The plain reference check lets speed be reset and the animal removed from Ocupados even
		// after the animal was destroyed.
		if ((object)_animal != null)
		{
			_animal.m_runSpeed = _corridaOriginal;
			Ocupados.Remove(_animal);
		}
		_junta = null;
		_animal = null;
	}

	private void Update()
	{
		// A broken joint, or an animal that is dead or already destroyed, ends the hitch.
		if ((object)_animal != null && (_animal == null || _junta == null || _animal.IsDead()))
		{
			Desatrelar();
		}
		else if (Atrelado)
		{
			AtualizarFila();
		}
	}

	/// <summary>
	/// Draws the rope from cordaA to a point on the animal's chest and on to cordaB, hidden unless
	/// hitched with both ends set. The middle point sits altura up and raioPeito forward from the
	/// animal's origin, along its own axes.
	/// </summary>
	private void LateUpdate()
	{
		if (!((Object)(object)corda == (Object)null))
		{
			bool flag = Atrelado && (Object)(object)cordaA != (Object)null && (Object)(object)cordaB != (Object)null;
			// enabled is written only when it changes.
			if (((Renderer)corda).enabled != flag)
			{
				((Renderer)corda).enabled = flag;
			}
			if (flag)
			{
				float num = ((alturaEngate >= 0f) ? alturaEngate : base.transform.InverseTransformPoint(ponto.position).y);
				Vector3 val = ((Component)_animal).transform.position + ((Component)_animal).transform.up * num + ((Component)_animal).transform.forward * raioPeito;
				corda.SetPosition(0, cordaA.position);
				corda.SetPosition(1, val);
				corda.SetPosition(2, cordaB.position);
			}
		}
	}

	/// <summary>
	/// A destroyed cart still releases its animal, restores the speed and leaves the shared
	/// collections.
	/// </summary>
	private void OnDestroy()
	{
		Desatrelar();
	}
}
