/*
 * Opens the first camera reported by the camera manager, attaches connect and disconnect handlers,
 * then reads its configuration: Width, Height and PayloadSize (value, max and min), PixelFormat,
 * AcquisitionMode, exposure and gain by feature name, and two trigger enumerations. Each lookup is
 * checked in order, and the first null or empty result prints an error and returns from Main. If
 * every read succeeds, Main waits in a one-second polling loop until a key is pressed, so that
 * connection events can still be reported while it waits.
 */
using System;

using CamNaviCtrl;



using System.Threading;

namespace CAM_CameraConfiguration
{
    class Program
    {
        static void Main(string[] args)
        {
            CameraManager cam_mgr = new CameraManager();
            // A count of zero ends the program before any ID lookup, so index 0 below is only
            // requested when at least one camera is reported.
            uint num_cameras = cam_mgr.GetNumCameras();
            if (num_cameras == 0)
                //Error invalid camera number
            {
                Console.WriteLine("ERROR: Invalid camera number !!");
                return;
            }

            // index의 0는 현재 연결되어 있는 카메라 index
            string camera_id = cam_mgr.GetCameraID(0);
            // An empty ID is treated as a failed lookup and ends the program before GetCamera is
            // called.
            if (camera_id.Length == 0)
                //Error invalid camera id
            {
                Console.WriteLine("ERROR: Invalid camera ID !!");
                return;
            }

            Camera mynavi_camera = cam_mgr.GetCamera(camera_id);
            if (mynavi_camera == null)
                //Error invalid camera
            {
                Console.WriteLine("ERROR: Invalid ICamera !!");
                return;
            }

            // The handlers are attached before the configuration reads and the wait loop, so
            // connect and disconnect events raised while the loop runs are printed to the console.
            mynavi_camera.EvtConnect += CamReConnectListener ;
            mynavi_camera.EvtDisconnect += CamDisConnectListener ;

            //get control family
            CameraConfigure configure = mynavi_camera.GetCameraConfigure();
            if (configure == null)
                //Error invalid camera configure
            {
                Console.WriteLine("ERROR: Invalid ICamConfigure !!");
                return;
            }

            //  camera 가로 사이즈
            if (configure.Width == null)
            {
                Console.WriteLine("ERROR: Invalid Width node !!");
                return;
            }
            // Each node is checked for null before its Value, Max and Min are read. The same
            // print-and-return pattern repeats for every node below, so the first missing node
            // stops the program and later nodes are not read.
            long width = configure.Width.Value;
            long width_max = configure.Width.Max;
            long width_min = configure.Width.Min;


            //  camera 세로 사이즈
            if (configure.Height == null)
            {
                Console.WriteLine("ERROR: Invalid Height node !!");
                return;
            }
            long height = configure.Height.Value;
            long height_max = configure.Height.Max;
            long height_min = configure.Height.Min;

            if (configure.PayloadSize == null)
            {
                Console.WriteLine("ERROR: Invalid PayloadSize node !!");
                return;
            }
            long payloadSize = configure.PayloadSize.Value;
            long payloadSize_max = configure.PayloadSize.Max;
            long payloadSize_min = configure.PayloadSize.Min;

            if (configure.PixelFormat == null)
            {
                Console.WriteLine("ERROR: Invalid PixelFormat node !!");
                return;
            }
            long pixelFormat = configure.PixelFormat.Value;
            if (configure.AcquisitionMode == null)
            {
                Console.WriteLine("ERROR: Invalid AcquisitionMode node !!");
                return;
            }
            long acqMode = configure.AcquisitionMode.Value;

            //camera 노출값
            NodeInt node_exp = configure.GetIntNode("ExposureTimeRaw");
            if (node_exp == null)
            {
                Console.WriteLine("ERROR: Invalid ExposureTimeRaw node !!");
                return;
            }
            long expo = node_exp.Value;
            long expo_max = node_exp.Max;
            long expo_min = node_exp.Min;

            //camera Trigger
           
            NodeEnum node_TriggerSource = configure.GetEnumNode("TriggerSource");
            if (node_TriggerSource == null)
            {
                Console.WriteLine("ERROR: Invalid TriggerSource node !!");
                return;
            }
            // TriggerSource and TriggerMode are enumeration nodes, but their Value is stored here
            // as a long.
            long triggerSource = node_TriggerSource.Value;

            NodeEnum node_TriggerMode = configure.GetEnumNode("TriggerMode");
            if (node_TriggerMode == null)
            {
                Console.WriteLine("ERROR: Invalid TriggerMode node !!");
                return;
            }
            long triggerMode = node_TriggerMode.Value;

            //camera Gain
            NodeInt node_gain = configure.GetIntNode("GainRaw");
            if (node_gain == null)
            {
                Console.WriteLine("ERROR: Invalid GainRaw node !!");
                return;
            }

            long gain = node_gain.Value;
            long gain_max = node_gain.Max;
            long gain_min = node_gain.Min;

            //Process Both Events and Keyboard.
            while (true)
            {
                // Sleeping one second per pass keeps Main alive so the handlers can still fire. A
                // keypress ends the loop within about a second, and the key is left unread in the
                // input buffer.
                Thread.Sleep(1000);
                if (Console.KeyAvailable)
                    break;
            }

        }

        /// <summary>
        /// Both handlers only print messages; they repeat the quit prompt because the keypress loop
        /// in Main is what ends the program.
        /// </summary>
        private static void CamReConnectListener(object sender, EvtConnectData e)
        {
            Console.WriteLine("My Camera Re-Connect Process !!");
            Console.WriteLine("Please press any key to quit !");
        }

        private static void CamDisConnectListener(object sender, EvtDisconnectData e)
        {
            Console.WriteLine("My Camera Disconnect Process !!");
            Console.WriteLine("Please press any key to quit !");
        }
    }
    
}
