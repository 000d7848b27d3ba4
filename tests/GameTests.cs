/*
 * Runs game scripts inside the started Game scene and checks their effects through scene state,
 * host log lines and RCC settings. It covers the exit menu, the billboard that moves ahead of the
 * car, the component that switches its object off, VR tilt input for cars, three camera image
 * effects and the Adverty adapters for XR, web requests and native plugins.
 */
using System;
using System.Linq;
using Adverty.PlatformSpecific;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class GameTests : EngineTest
{
    [Fact]
    public void ExitMenuReturnsToMainMenuOnEscapeAndQuitsOnExit()
    {
        StartCx();
        Make<ExitMenuManager>("exit");
        // Escape returns to MainMenu, which removes the first menu, so a new one is made to test
        // the exit button.
        Host.Press(KeyCode.Escape);
        Host.Step(2);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Make<ExitMenuManager>("exit").ClickExit();
        Assert.Equal(1, Logged("Application.Quit"));
    }

    [Fact]
    public void BillboardRecyclerMovesAheadOfTheCarUntilGameOver()
    {
        StartCx();
        var car = Make<CarCamera>("car", null, c => c.transform.position = new Vector3(0, 0, 100));
        var board = Make<BillboardRecycler>("board").transform;
        // With the car at z 100, the board stays at 0 through 740 steps, then moves to 400 within
        // the next 20.
        Host.Step(740);
        Assert.Equal(0f, board.position.z);
        Host.Step(20);
        Assert.Equal(400f, board.position.z);
        // Setting gameover with the car at 500 still lets the board make one move to 800. After
        // that, moving the car to 2000 leaves it in place.
        car.gameover = true;
        car.transform.position = new Vector3(0, 0, 500);
        Host.Step(500);
        Assert.Equal(800f, board.position.z);
        car.transform.position = new Vector3(0, 0, 2000);
        Host.Step(1000);
        Assert.Equal(800f, board.position.z);
    }

    [Fact]
    public void DisableOnStartDeactivatesItsObject()
    {
        StartCx();
        var d = Make<DisableOnStart>("d");
        Host.Step();
        Assert.False(d.gameObject.activeSelf);
    }

    [Fact]
    public void VRCarInputDrivesEveryControllableCarFromTheTilt()
    {
        StartCx();
        // Each button is its own object, so its position and active state can be checked
        // separately.
        Func<string, RCC_UIController> button = n => Make<RCC_UIController>(n);
        var input = Make<VRCarInput>("input", null, v =>
        {
            v.gasButton = button("gas");
            v.brakeButton = button("brake");
            v.leftButton = button("left");
            v.rightButton = button("right");
            v.headLightsButton = button("lights");
        });
        Host.Step();
        var car = Make<RCC_CarControllerV3>("car");
        // With canControl false this car ignores the input, so its gas stays 0.
        var parked = Make<RCC_CarControllerV3>("parked", null, c => c.canControl = false);
        input.leftButton.transform.position = new Vector3(-5, 0, 0);
        input.headLightsButton.pressing = true;
        // A tilt of 0.3 times gyroSensitivity 2 gives the 0.6 steer, which is rounded to three
        // places against float error.
        Input.acceleration = new Vector3(0.3f, 0, 0);
        RCC_Settings.Instance.gyroSensitivity = 2;
        Host.Step();
        Assert.Equal(new[] { 1f, 0.6f, 1f }, new[] { car.gasInput, (float)Math.Round(car.steerInput, 3), car.boostInput });
        Assert.True(car.highBeamHeadLightsOn);
        Assert.Equal(0f, parked.gasInput);
        // The brake button takes the left button's x of -5, and the gas and left buttons end up
        // inactive.
        Assert.Equal(-5f, input.brakeButton.transform.position.x);
        Assert.False(input.gasButton.gameObject.activeSelf || input.leftButton.gameObject.activeSelf);
        var camera = Make<RCC_Camera>("camera");
        input.ChangeCamera();
        Assert.Equal(1, camera.cameraMode);
        // Controller 2 selects steering-wheel steering; 0 turns off both wheel and accelerometer
        // steering.
        input.ChangeController(2);
        Assert.True(RCC_Settings.Instance.useSteeringWheelForSteering && !RCC_Settings.Instance.useAccelerometerForSteering);
        input.ChangeController(0);
        Assert.False(RCC_Settings.Instance.useSteeringWheelForSteering || RCC_Settings.Instance.useAccelerometerForSteering);

        // With the first input disabled, a second VRCarInput holding only a brake button drives
        // the car, and two steps later the high beams are off.
        input.enabled = false;
        Make<VRCarInput>("brake only", null, v => v.brakeButton = button("brake"));
        Host.Step(2);
        Assert.False(car.highBeamHeadLightsOn);
    }

    [Fact]
    public void ImageEffectsDrawTheCameraImageThroughTheirMaterial()
    {
        StartCx();
        Make<Camera>("camera", null, c =>
        {
            c.gameObject.AddComponent<SepiaTone>().shader = Shader.Find("Sepia");
            c.gameObject.AddComponent<Twirl>().shader = Shader.Find("Twirl");
            c.gameObject.AddComponent<Vortex>().shader = Shader.Find("Vortex");
        });
        // This SepiaTone has no shader, so it disables itself and adds no Blit line.
        var unshaded = Make<Camera>("plain").gameObject.AddComponent<SepiaTone>();
        Host.Step();
        // Only Graphics lines are compared, in the order the components were added. Twirl and
        // Vortex also pass angle, center and radius to their material.
        Assert.Equal(new[] { "Graphics.Blit Sepia", "Graphics.Blit Twirl _Angle=50 _Center=(0.5, 0.5) _Radius=(0.3, 0.3)",
            "Graphics.Blit Vortex _Angle=50 _Center=(0.5, 0.5) _Radius=(0.4, 0.4)" }, Host.log.Where(l => l.StartsWith("Graphics")));
        Assert.False(unshaded.enabled);
    }

    [Fact]
    public void AdvertyAdaptersServeTheSdk()
    {
        StartCx();
        // The native assembly is the one holding the game's InitData type.
        Assert.Same(typeof(InitData).Assembly, Adverty.EnvironmentSettings.NativeAssembly);
        XRSettings.enabled = true;
        XRDevice.model = "Quest";
        var vr = new VRSettings();
        Assert.True(vr.IsEnabled());
        Assert.Equal("Quest", vr.GetModel());
        files["ad.png"] = "png";
        var web = new WebRequest();
        // The three URLs are a served file, a path the server answers with 404, and port 1 on
        // loopback, where nothing is expected to listen.
        var requests = new[] { url + "ad.png", url + "none.png", "http://127.0.0.1:1/ad.png" }.Select(u => web.GetTexture(u, true)).ToArray();
        var sent = requests.Select(r => web.Send(r)).ToArray();
        Host.Step();
        Assert.True(sent.All(s => s.isDone));
        // Only the 404 counts as an HTTP error, and only the failed connection counts as a network
        // error.
        Assert.Equal(new[] { false, true, false }, requests.Select(r => web.IsHttpError(r)));
        Assert.Equal(new[] { false, false, true }, requests.Select(r => web.IsNetworkError(r)));
        // The host has no native plugin library, so the plugin call throws.
        Assert.Throws<DllNotFoundException>(() => new AndroidWebViewTexture().NativeIssuePluginEvent(1));
    }
}
