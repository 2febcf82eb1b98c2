/*
 * Opens the first camera the manager reports and reads its configuration nodes, stopping with a
 * printed error at the first step that comes back empty or null. It treats a missing
 * PwmTriggerSource node as a lack of PWM support. It then drives PWM in three stages in order:
 * continuous, software-triggered, and Line3-triggered. Each stage changes the trigger source and
 * pulse settings and prints PwmStatus as it goes.
 */
using System;
using System.Linq;

using CamNaviCtrl;

namespace CAM_PWMConfiguration
{
    class Program
    {
        static void Main(string[] args)
        {
            CameraManager mgr = new CameraManager();

            // With no cameras, index 0 in the next call would not exist, so the program stops
            // here.
            uint cameraNumber = mgr.GetNumCameras();
            if (cameraNumber == 0)
            {
                Console.WriteLine("ERROR: Invalid camera number !!");
                return;
            }

            // Only the camera at index 0 is used, and an empty ID counts as failure.
            string id = mgr.GetCameraID(0);
            if (id.Length == 0)
            {
                Console.WriteLine("ERROR: Invalid camera ID !!");
                return;
            }

            Camera camera = mgr.GetCamera(id);
            if (camera == null)
            {
                Console.WriteLine("ERROR: Invalid ICamera !!");
                return;
            }

            CameraConfigure configure = camera.GetCameraConfigure();
            if (configure == null)
            {
                Console.WriteLine("ERROR: Invalid ICamConfigure !!");
                return;
            }

            NodeEnum pwmTriggerSource = configure.GetEnumNode("PwmTriggerSource");
            if (null == pwmTriggerSource)
            {
                Console.WriteLine("ERROR: Camera does not support PWM function !!");
                return;
            }

            NodeComd pwmTriggerSoftware = configure.GetComdNode("PwmTriggerSoftware");
            NodeEnum pwmInputMode = configure.GetEnumNode("PwmDigitalInputTriggerMode");
            NodeInt pwmInputDelay = configure.GetIntNode("PwmDigitalInputTriggerDelay");
            NodeFloat pwmLowPeriod = configure.GetFloatNode("PwmLowPeriod");
            NodeFloat pwmHighPeriod = configure.GetFloatNode("PwmHighPeriod");
            NodeInt pwmOutputCount = configure.GetIntNode("PwmOutputCount");
            NodeBool pwmStatus = configure.GetBoolNode("PwmStatus");

            Console.WriteLine("PWM trigger source: {0}", pwmTriggerSource.GetValue());
            // The next message labels value 1 as Continuous; status is then polled every 100 ms
            // until a key is pressed.
            pwmTriggerSource.SetValue(1);
            Console.WriteLine("Change PWM trigger source to \"Continuous\": {0}", pwmTriggerSource.GetValue());
            do
            {
                Console.WriteLine("Get PWM status: {0}", pwmStatus.GetValue());
                System.Threading.Thread.Sleep(100);
            } while (!Console.KeyAvailable);
            // The pressed key is consumed without echo so KeyAvailable is false again; otherwise
            // the final Line3 loop would exit after one pass.
            Console.ReadKey(true);


            // Output count and both periods are set before switching to Software, so the following
            // Execute calls run with these values.
            pwmOutputCount.SetValue(65535);
            pwmLowPeriod.SetValue(12750);
            pwmHighPeriod.SetValue(12750);
            pwmTriggerSource.SetValue(2);   // Software
            Console.WriteLine("Change PWM trigger source to \"Software\": {0}", pwmTriggerSource.GetValue());
            pwmTriggerSoftware.Execute();
            // Status is read right after each Execute and again after a short sleep, giving its
            // value at two moments.
            Console.WriteLine("Get PWM status: {0}", pwmStatus.GetValue());
            System.Threading.Thread.Sleep(1);
            Console.WriteLine("Get PWM status: {0}", pwmStatus.GetValue());
            pwmTriggerSoftware.Execute();
            System.Threading.Thread.Sleep(100);
            Console.WriteLine("Get PWM status: {0}", pwmStatus.GetValue());
            System.Threading.Thread.Sleep(1);
            Console.WriteLine("Get PWM status: {0}", pwmStatus.GetValue());


            pwmTriggerSource.SetValue(3);   // Line 3
            Console.WriteLine("Change PWM trigger source to \"Line3\": {0}", pwmTriggerSource.GetValue());
            // After the switch to Line3, a count of 1 and shorter periods are set, and status is
            // then printed once per second until a key is pressed.
            pwmOutputCount.SetValue(1);
            pwmLowPeriod.SetValue(2500);
            pwmHighPeriod.SetValue(2500);
            do
            {
                Console.WriteLine("Get PWM status from Line3 trigger: {0}", pwmStatus.GetValue());
                System.Threading.Thread.Sleep(1000);
            } while (!Console.KeyAvailable);
        }
    }
}
