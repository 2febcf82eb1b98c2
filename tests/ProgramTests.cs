/*
 * Runs each sample program as its own process through Terminal, presses keys when the expected
 * prompts appear, and checks what it prints. With CAMNAVI_TRACE set to 1, the output also holds
 * lines such as "CAM0: Name = value" and "Name executed", and InOrder checks them in sequence.
 * CAMNAVI_CONFIG points a run at a setup file written by Terminal.Setup, which the missing-feature
 * tests use. CAMNAVI_UNPLUG names a file whose creation and deletion the program reports as a
 * disconnect and a reconnect. Ended also requires exit code 0, even for the runs that stop on an
 * error.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace CamNavi.Tests
{
    /// <summary>Each program, run on a terminal against the stand-in's default setup.</summary>
    public class ProgramTests
    {
        /// <summary>
        /// This pair is passed as an environment entry to turn on the trace lines.
        /// </summary>
        static readonly (string, string) Trace = ("CAMNAVI_TRACE", "1");

        [Fact]
        public void Pwm001ReadsBackEachTriggerSourceAndWritesThePeriods()
        {
            // Each key press moves the program to its next PWM trigger source. The writes seen
            // after each source show the counts and periods that source uses.
            using var run = new Terminal("001_CAMPWMConfiguration", Trace);
            run.WaitFor("Get PWM status: False");
            run.Key();
            run.WaitFor("Get PWM status from Line3 trigger:");
            run.Key();
            Terminal.InOrder(run.Ended(),
                "Change PWM trigger source to \"Continuous\": 1",
                "CAM0: PwmOutputCount = 65535", "CAM0: PwmLowPeriod = 12750", "CAM0: PwmHighPeriod = 12750",
                "Change PWM trigger source to \"Software\": 2", "CAM0: PwmTriggerSoftware executed",
                "Change PWM trigger source to \"Line3\": 3",
                "CAM0: PwmOutputCount = 1", "CAM0: PwmLowPeriod = 2500", "CAM0: PwmHighPeriod = 2500");
        }

        [Fact]
        public void Grab002PrintsTenConsecutiveFramesThenStops()
        {
            using var run = new Terminal("002_IMGSyncImageAcquisition", Trace);
            // 0x4B000 = 307200 = 640 × 480. After ten frames the 300 ms sleep gives an eleventh
            // frame the chance to appear, which the exact count of 10 would catch.
            run.WaitFor("Size [4B000]", 10);
            Thread.Sleep(300);
            run.Key();
            string output = run.Ended();
            Assert.Equal(10, Regex.Matches(output, @"Size \[4B000\]").Count);   // 640 x 480 Mono8
            var data = Regex.Matches(output, @"DATA\[([0-9A-F]+)\]").Select(m => System.Convert.ToInt32(m.Groups[1].Value, 16)).ToArray();
            // Frame k prints its first three bytes k, k + 1, k + 2, so the expected list 0,1,2,
            // 1,2,3, …, 9,10,11 shows ten frames with none skipped.
            Assert.Equal(Enumerable.Range(0, 10).SelectMany(k => new[] { k, k + 1, k + 2 }), data);
            Terminal.InOrder(output, "CAM0: AcquisitionStart executed", "Size", "CAM0: AcquisitionStop executed");
        }

        [Fact]
        public void Dio004ReportsAnInterruptAtEachInvertFlip()
        {
            using var run = new Terminal("004_DIODioConfiguration");
            // This run has no trace. Each interrupt comes after an invert flip: the first with
            // State 1 and TriggerEdge 1, the second with State 0 and TriggerEdge 2.
            run.WaitFor("DI Interrupt is found", 2);
            run.Key();
            Terminal.InOrder(run.Ended(),
                "State = [1]", "TriggerEdge = [1]", "DI Interrupt is found",
                "State = [0]", "TriggerEdge = [2]", "DI Interrupt is found");
        }

        [Fact]
        public void Settings005AnnouncesDisconnectAndReconnect()
        {
            // A random name under the temp folder points to a file that does not exist yet, so the
            // camera starts out plugged in. The 3 s sleep comes before the file is created.
            string unplug = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            using var run = new Terminal("005_CAMCameraConfiguration", ("CAMNAVI_UNPLUG", unplug));
            Thread.Sleep(3000);
            File.WriteAllText(unplug, "");
            run.WaitFor("My Camera Disconnect Process !!");
            File.Delete(unplug);
            run.WaitFor("My Camera Re-Connect Process !!");
            run.Key();
            Terminal.InOrder(run.Ended(), "My Camera Disconnect Process !!", "Please press any key to quit !",
                "My Camera Re-Connect Process !!", "Please press any key to quit !");
        }

        [Theory]
        [InlineData("006_IMGSyncImgAcqMultiCamera")]
        [InlineData("009_IMGAsyncImgAcqMultiCamera")]
        public void TwoCameraGrabPrintsFramesOfBoth(string program)
        {
            using var run = new Terminal(program);
            // CAM0 prints 0x4B000 = 640 × 480 and CAM1 prints 0x12C00 = 76800 = 320 × 240. Both
            // the sync and async programs must print three frames from each camera.
            run.WaitFor("Size [4B000]", 3);   // CAM0, 640 x 480
            run.WaitFor("Size [12C00]", 3);   // CAM1, 320 x 240
            run.Key();
            Assert.Contains("DATA[2]", run.Ended());
        }

        [Fact]
        public void Light007WritesTheComputedPwmAndFiresTheOneShot()
        {
            using var run = new Terminal("007_ZensaLin", Trace);
            // The light card is traced with the prefix "card:". The PWM settings must come before
            // the enables and the one-shot, and both disables must come after it.
            run.WaitFor("card: OneShotTriggerSoftware executed");
            run.Key();
            Terminal.InOrder(run.Ended(),
                "card: PwmHighPeriod = 160", "card: PwmLowPeriod = 40", "card: PwmOutputCount = 1000",
                "card: PwmEnable = true", "card: OneShotEnable = true", "card: OneShotTriggerSoftware executed",
                "card: PwmEnable = false", "card: OneShotEnable = false");
        }

        [Fact]
        public void Led008StepsThroughTheThreeLeds()
        {
            using var run = new Terminal("008_CAMLEDConfiguration", Trace);
            foreach (string led in new[] { "LED0", "LED1", "LED2" })
            {
                run.WaitFor($"(Press any key to off {led})");
                run.Key();
            }
            Terminal.InOrder(run.Ended(),
                "Set LED0 (Blue)", "CAM0: LedSelector = 0", "CAM0: LedGpo = true", "CAM0: LedGpo = false",
                "Set LED1 (Green)", "CAM0: LedSelector = 1", "CAM0: LedGpo = true", "CAM0: LedGpo = false",
                "Set LED2 (Orange)", "CAM0: LedSelector = 2", "CAM0: LedGpo = true", "CAM0: LedGpo = false",
                "Set all LED to default");
        }

        [Fact]
        public void EveryProgramStopsWithoutACamera()
        {
            // This setup holds only a card and no camera. Every program must print just the one
            // error line and still exit with code 0.
            string none = Terminal.Setup("card\nbool PwmEnable 0\n");
            foreach (string program in new[] { "001_CAMPWMConfiguration", "002_IMGSyncImageAcquisition",
                "004_DIODioConfiguration", "005_CAMCameraConfiguration", "006_IMGSyncImgAcqMultiCamera",
                "007_ZensaLin", "008_CAMLEDConfiguration", "009_IMGAsyncImgAcqMultiCamera" })
            {
                using var run = new Terminal(program, ("CAMNAVI_CONFIG", none));
                Assert.Equal("ERROR: Invalid camera number !!\n", run.Ended());
            }
        }

        [Fact]
        public void TwoCameraProgramsStopWithOneCamera()
        {
            // With a single camera, the two-camera programs stop at their configure check.
            string one = Terminal.Setup("camera ONLY\nint TLParamsLocked 0 0 1 1\n");
            foreach (string program in new[] { "006_IMGSyncImgAcqMultiCamera", "009_IMGAsyncImgAcqMultiCamera" })
            {
                using var run = new Terminal(program, ("CAMNAVI_CONFIG", one));
                Assert.Equal("ERROR: Invalid ICamConfigure !!\n", run.Ended());
            }
        }

        [Fact]
        public void PwmAndLedProgramsStopOnACameraWithoutThem()
        {
            // This camera has Width but no PWM or LED features, so each program stops at its own
            // feature check.
            string plain = Terminal.Setup("camera PLAIN\nint Width 640 16 4096 16\n");
            using (var run = new Terminal("001_CAMPWMConfiguration", ("CAMNAVI_CONFIG", plain)))
                Assert.Equal("ERROR: Camera does not support PWM function !!\n", run.Ended());
            using (var run = new Terminal("008_CAMLEDConfiguration", ("CAMNAVI_CONFIG", plain)))
                Assert.Equal("ERROR: Camera does not support LED function !!\n", run.Ended());
        }
    }
}
