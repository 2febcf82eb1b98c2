/*
 * Lights the LEDs of the first camera found, one at a time, from a console program. Main follows a
 * chain from camera count to ID, camera, configuration and the LedSelector node. If any link comes
 * back empty, it prints an error and returns. Every LED write comes after a LedSelector.SetValue,
 * so the mode and output writes reach the LED selected last.
 */
using System;
using CamNaviCtrl;
using System.Threading;

namespace CAM_LEDConfiguration
{
    class Program
    {
        static void Main(string[] args)
        {
            CameraManager cameraMan = new CameraManager();

            uint num = cameraMan.GetNumCameras();
            // With zero cameras the program stops here, before GetCameraID(0) asks for an index
            // that would not exist.
            if (num == 0)
            {
                Console.WriteLine("ERROR: Invalid camera number !!");
                return;
            }
            
            string id = cameraMan.GetCameraID(0);
            if (id.Length == 0)
            {
                Console.WriteLine("ERROR: Invalid camera ID !!");
                return;
            }

            Camera camera = cameraMan.GetCamera(id);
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

            // Only LedSelector is checked; a camera without it is treated as having no LED
            // support.
            NodeEnum LedSelector = configure.GetEnumNode("LedSelector");
            if (LedSelector == null)
            {
                Console.WriteLine("ERROR: Camera does not support LED function !!");
                return;
            }

            NodeEnum LedMode = configure.GetEnumNode("LedMode");
 
            NodeBool LedToggleEnable = configure.GetBoolNode("LedToggleEnable");
            NodeInt LedToggleRate = configure.GetIntNode("LedToggleRate");
            NodeBool LedGpo = configure.GetBoolNode("LedGpo");

            Console.WriteLine("Set all LED to GPO mode off state");
            // Indices 0 to 2 cover the three LEDs lit below (blue, green, orange), so every LED
            // starts switched off.
            for (int i = 0; i < 3; ++i)
            {
                LedSelector.SetValue(i);
                LedMode.SetValue(1); // GPO mode
                LedGpo.SetValue(false);
            }

            Console.WriteLine("Set LED0 (Blue) in GPO mode on. (Press any key to off LED0)");
            LedSelector.SetValue(0);
            LedGpo.SetValue(true);
            
            // Wait key pressed
            do
            {
                // Polls every 100 ms; the loop ends once a key is waiting.
                Thread.Sleep(100);
            }
            while (Console.KeyAvailable == false);
            // Reading the key with no echo empties the input, so KeyAvailable is false again for
            // the next wait loop.
            Console.ReadKey(true);

            LedGpo.SetValue(false);

            Console.WriteLine("Set LED1 (Green) in GPO mode on. (Press any key to off LED1)");
            LedSelector.SetValue(1);
            LedGpo.SetValue(true);

            // Wait key pressed
            do
            {
                Thread.Sleep(100);
            }
            while (Console.KeyAvailable == false);
            Console.ReadKey(true);

            LedGpo.SetValue(false);

            Console.WriteLine("Set LED2 (Orange) in GPO mode on. (Press any key to off LED2)");
            LedSelector.SetValue(2);
            LedGpo.SetValue(true);

            // Wait key pressed
            do
            {
                Thread.Sleep(100);
            }
            while (Console.KeyAvailable == false);
            Console.ReadKey(true);

            LedGpo.SetValue(false);

            Console.WriteLine("Set all LED to default");
            // Writes the same mode-1, off values as the first loop to all three LEDs.
            for (int i = 0; i < 3; ++i)
            {
                LedSelector.SetValue(i);
                LedMode.SetValue(1); // GPO mode
                LedGpo.SetValue(false);
            }
        }
    }
}
