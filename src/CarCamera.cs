using UnityEngine;

/// <summary>
/// The camera that follows the car.
/// </summary>
public class CarCamera : MonoBehaviour {
	public bool gameover;
}
