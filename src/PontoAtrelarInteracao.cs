/*
 * Player interaction on a cart's hitch area: the hover text offers hitching or unhitching the
 * cart's animal, and use toggles it through CarrocaAtrelavel, showing the outcome as a
 * centre-screen message.
 */
using UnityEngine;

namespace Montarias;

internal class PontoAtrelarInteracao : MonoBehaviour, Hoverable, Interactable
{
	public CarrocaAtrelavel carroca;

	public string GetHoverName()
	{
		return "Varais da carroça";
	}

	/// <summary>
	/// Empty when no cart is linked; Localize resolves the $KEY_Use token in the prompt.
	/// </summary>
	public string GetHoverText()
	{
		if (carroca == null)
		{
			return "";
		}
		string text = ((!carroca.Atrelado) ? ("Atrelar o " + carroca.nomeAnimal) : ("Desatrelar o " + carroca.nomeAnimal));
		return Localization.instance.Localize(GetHoverName() + "\n[<color=yellow><b>$KEY_Use</b></color>] " + text);
	}

	public float GetHoverOffset()
	{
		return 0f;
	}

	/// <summary>
	/// Held presses are ignored; any other press with a linked cart returns true, even when no
	/// animal is found or hitching fails, so the message is shown.
	/// </summary>
	public bool Interact(Humanoid user, bool hold, bool alt)
	{
		if (hold || carroca == null)
		{
			return false;
		}
		if (carroca.Atrelado)
		{
			carroca.Desatrelar();
			user.Message(MessageHud.MessageType.Center, Maiuscula(carroca.nomeAnimal) + " desatrelado");
			return true;
		}
		Character animal = carroca.ProcurarAnimal();
		if (animal == null)
		{
			user.Message(MessageHud.MessageType.Center, $"Nenhum {carroca.nomeAnimal} domado a menos de {CarrocaAtrelavel.Distancia:0} m");
			return true;
		}
		user.Message(MessageHud.MessageType.Center, carroca.Atrelar(animal) ? (Maiuscula(carroca.nomeAnimal) + " atrelado") : "Não foi possível atrelar");
		return true;
	}

	public bool UseItem(Humanoid user, ItemDrop.ItemData item)
	{
		return false;
	}

	/// <summary>
	/// Capitalises only the first character; null or empty input is returned as is.
	/// </summary>
	private static string Maiuscula(string s)
	{
		if (!string.IsNullOrEmpty(s))
		{
			return char.ToUpper(s[0]) + s.Substring(1);
		}
		return s;
	}
}
