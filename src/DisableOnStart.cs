/*
 * Hides its own GameObject once, when the component first starts.
 */
using UnityEngine;

public class DisableOnStart : MonoBehaviour
{
	void Start()
	{
		this.gameObject.SetActive(false);
	}
}
