/*
 * Drives every controllable car with full throttle and accelerometer steering while the touch
 * controls stay hidden. Start hides the buttons and collects the vehicles. Update collects them
 * again if none were found, keeps the steering controls hidden, and writes gas, brake, steer,
 * handbrake, boost and headlight inputs into each car whose canControl is set.
 */
using CX.API;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;

public class VRCarInput : MonoBehaviour
{
    public RCC_CarControllerV3[] carControllers;
    public RCC_UIController gasButton;
    public RCC_UIController brakeButton;
    public RCC_UIController leftButton;
    public RCC_UIController rightButton;
    public RCC_UISteeringWheelController steeringWheel;
    public RCC_UIController handbrakeButton;
    public RCC_UIController NOSButton;
    public RCC_UIController headLightsButton;
    public GameObject gearButton;
    private float gasInput;
    private float brakeInput;
    private float leftInput;
    private float rightInput;
    private float steeringWheelInput;
    private float handbrakeInput;
    private float gyroInput = 0;
    private float NOSInput = 1;
    private Vector3 orgBrakeButtonPos;

    private void Start() {
		
		if(gasButton) {gasButton.gameObject.SetActive(false);}
		if(leftButton) {leftButton.gameObject.SetActive(false);}
		if(rightButton) {rightButton.gameObject.SetActive(false);}
		if(brakeButton) {brakeButton.gameObject.SetActive(false);}
		if(steeringWheel) {steeringWheel.gameObject.SetActive(false);}
		if(handbrakeButton) {handbrakeButton.gameObject.SetActive(false);}
		if(NOSButton) {NOSButton.gameObject.SetActive(false);}
		if(headLightsButton) {headLightsButton.gameObject.SetActive(false);}
        if(gearButton) {gearButton.gameObject.SetActive(false);}
        orgBrakeButtonPos = brakeButton.transform.position;
        GetVehicles();
	}
    public void GetVehicles()
    {
        carControllers = FindObjectsOfType<RCC_CarControllerV3>();
    }
	private void Update()
    {
        // Runs the search each frame while the list is empty, so cars that appear after Start are
        // still picked up.
        if (carControllers == null || carControllers.Length == 0) GetVehicles();
        // Moves the brake button to the hidden left button's spot every frame.
        if(leftButton) {brakeButton.transform.position = leftButton.transform.position;}
        if(steeringWheel && steeringWheel.gameObject.activeInHierarchy){ steeringWheel.gameObject.SetActive(false);}
		if(leftButton && leftButton.gameObject.activeInHierarchy) {leftButton.gameObject.SetActive(false);}
		if(rightButton && rightButton.gameObject.activeInHierarchy) {rightButton.gameObject.SetActive(false);}

        // Throttle is held at full, and with NOSInput at its initial 1 the clamp gives Clamp01(1 +
        // 0) = 1.
        gasInput = 1;
        // Steering comes from device tilt whatever the ChangeController flags say: an
        // acceleration.x of 0.2 with a gyroSensitivity of 2.5 gives a steer of 0.5.
        gyroInput = Input.acceleration.x * RCC_Settings.Instance.gyroSensitivity;

        for (int i = 0; i < carControllers.Length; i++)
        {
            if (carControllers[i].canControl)
            {
                carControllers[i].gasInput = Mathf.Clamp01(gasInput + (NOSInput - 1));
                carControllers[i].brakeInput = brakeInput;
                carControllers[i].steerInput = gyroInput;
                carControllers[i].handbrakeInput = handbrakeInput;
                carControllers[i].boostInput = NOSInput;
                // High beams are on only while the headlights button exists and is being pressed.
                carControllers[i].highBeamHeadLightsOn = headLightsButton && headLightsButton.pressing;
            }
        }
	} 
    /// <summary>
    /// Returns the button's input value, or 0 when no button is assigned.
    /// </summary>
    private float GetInput(RCC_UIController button)
    {
        if(button == null)
        {
            return 0;
        }
        return button.input;
        
    }

    public void ChangeCamera() {

		// Does nothing when no RCC_Camera is in the scene.
		if(FindObjectOfType<RCC_Camera>()) {
			FindObjectOfType<RCC_Camera>().ChangeCamera();
		}

	}
	public void ChangeController (int index){ 

		// Index 0 turns off both steering modes, 1 selects the accelerometer and 2 the steering
		// wheel; any other value leaves RCC_Settings unchanged.
		switch (index){

		case 0: 
			RCC_Settings.Instance.useAccelerometerForSteering = false;

			RCC_Settings.Instance.useSteeringWheelForSteering = false;

			break;
		case 1: 
			RCC_Settings.Instance.useAccelerometerForSteering = true;

			RCC_Settings.Instance.useSteeringWheelForSteering = false;

			break;
		case 2: 
			RCC_Settings.Instance.useAccelerometerForSteering = false;

			RCC_Settings.Instance.useSteeringWheelForSteering = true;

			break;

		}

	}
}
