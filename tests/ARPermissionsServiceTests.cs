/*
 * Tests drive ARPermissionsService on the UnityStub engine: they set what the simulated device
 * answers, let engine time pass, then check how often each of the three service events fired and
 * what the service reports about AR support and detection.
 */
using NUnit.Framework;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityStub;

// States come from an ARSession as the device answers (UnityStub.ArDevice).
public class ARPermissionsServiceTests
{
    private ARPermissionsService service;
    private int tracking, unsupported, denied;

    [SetUp]
    public void SetUp()
    {
        Engine.Reset();
        Engine.PersistentDataPath = TestSupport.TempFolder();
        UnityThread.initUnityThread();
        service = new GameObject("ProjectContext").AddComponent<ARPermissionsService>();
        // The counters are fields shared by every test, so they are zeroed here before the
        // handlers are attached.
        tracking = unsupported = denied = 0;
        service.OnDeviceARSessionTrackingIsActive += () => tracking++;
        service.OnDeviceDoesNotSupportAR += () => unsupported++;
        service.OnUserHasDeniedPermission += () => denied++;
        Engine.Step();
    }

    private void StartSession(SessionAnswer answer)
    {
        ArDevice.SessionAnswer = answer;
        // The answer is set before the ARSession is created; the engine then runs three seconds,
        // and the asserts check the state reached by then.
        new GameObject("AR Session").AddComponent<ARSession>();
        Engine.RunFor(3f);
    }

    [Test]
    public void SessionTracking_MarksArSupported_AndRemembersIt()
    {
        StartSession(SessionAnswer.Tracking);

        // Tracking may be reported more than once, so only a lower bound is checked, while the
        // other events must fire exactly once.
        Assert.GreaterOrEqual(tracking, 1);
        Assert.AreEqual(0, unsupported + denied);
        Assert.IsTrue(service.IsARSupported);
        Assert.IsTrue(service.IsARDetectionComplete);
        Assert.AreEqual(ArDetectionState.Supported, service.ArDetectionState);
    }

    [Test]
    public void Unsupported_MarksArUnsupported_AndRemembersIt()
    {
        StartSession(SessionAnswer.Unsupported);

        Assert.AreEqual(1, unsupported);
        Assert.AreEqual(0, tracking + denied);
        Assert.IsFalse(service.IsARSupported);
        Assert.IsTrue(service.IsARDetectionComplete);
        Assert.AreEqual(ArDetectionState.NotSupported, service.ArDetectionState);
    }

    [Test]
    public void DeclinedInstall_ReportsDeniedOnce_EvenAfterInstallTimeout()
    {
        StartSession(SessionAnswer.Install);

        Assert.AreEqual(1, denied);
        Assert.AreEqual(0, tracking + unsupported);
        Assert.IsFalse(service.IsARSupported);
        Assert.IsTrue(service.IsARDetectionComplete);
        // A declined install ends detection without NotSupported: the state stays Unknown and
        // IsARSupported is false.
        Assert.AreEqual(ArDetectionState.Unknown, service.ArDetectionState);
    }

    [Test]
    public void CameraDenied_RaisesDeniedBeforeAnsweringFalse_DetectionEndsUnsupported()
    {
        ArDevice.CameraPermission = CameraAnswer.Deny;
        string order = "";
        // This handler is added after the counter from SetUp, so both run; the string records
        // whether the denial or the answer arrives first.
        service.OnUserHasDeniedPermission += () => order += "denied ";
        Assert.IsFalse(service.IsARDetectionComplete);

        service.AskForCameraPermissions(allowed => order += "answer:" + allowed);
        // The callback is not called synchronously; the answer comes only once the engine runs.
        Assert.AreEqual("", order, "the user answers later");
        Engine.RunFor(0.2f);

        Assert.AreEqual("denied answer:False", order);
        Assert.IsTrue(service.IsARDetectionComplete);
        Assert.IsFalse(service.IsARSupported);
    }

    [Test]
    public void CameraAllowed_AnswersTrue_ThenAtOnceWhenAskedAgain()
    {
        bool? first = null, second = null;

        service.AskForCameraPermissions(allowed => first = allowed);
        Engine.RunFor(0.2f);
        // No engine time passes before the asserts, so the second callback must run at once from
        // the remembered answer.
        service.AskForCameraPermissions(allowed => second = allowed);

        Assert.AreEqual(true, first);
        Assert.AreEqual(true, second);
        Assert.AreEqual(0, denied);
    }
}
