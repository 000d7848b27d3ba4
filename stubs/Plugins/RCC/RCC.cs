// Stand-in for the Realistic Car Controller asset: the cars, UI controls, settings and camera hold
// the inputs and modes that the game sets; no physics.
using UnityEngine;

public class RCC_CarControllerV3 : MonoBehaviour
{
    public bool canControl = true;
    public float gasInput;
    public float brakeInput;
    public float steerInput;
    public float handbrakeInput;
    public float boostInput;
    public bool highBeamHeadLightsOn;
}

public class RCC_UIController : MonoBehaviour
{
    public float input;
    public bool pressing;
}

public class RCC_UISteeringWheelController : MonoBehaviour
{
}

public class RCC_Settings
{
    static RCC_Settings _instance;
    public float gyroSensitivity = 2.5f;
    public bool useAccelerometerForSteering;
    public bool useSteeringWheelForSteering;

    public static RCC_Settings Instance
    {
        get
        {
            if (_instance == null) _instance = new RCC_Settings();
            return _instance;
        }
    }
}

public class RCC_Camera : MonoBehaviour
{
    public int cameraMode;

    /// <summary>Switches to the next of the three camera modes.</summary>
    public void ChangeCamera()
    {
        cameraMode = (cameraMode + 1) % 3;
    }
}
