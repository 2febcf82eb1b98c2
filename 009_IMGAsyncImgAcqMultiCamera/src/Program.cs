/*
 * Opens the cameras at indexes 0 and 1 through one CameraManager, sends both cameras'
 * EvtImageReady events to a shared ImageListener, and runs both acquisitions until a key is
 * pressed. Main works in pairs: each configuration step is null-checked on both cameras, then
 * applied to camera 1 and then camera 2. Setup sets TLParamsLocked to 1, sets AcquisitionMode,
 * executes AcquisitionStart and calls StartAcq. Teardown runs AcquisitionStop and StopAcq, then
 * sets TLParamsLocked back to 0. An empty first camera ID, a null configuration or a null node
 * prints an error and returns from Main before any later step runs.
 */
using System;
using System.Threading;
using CamNaviCtrl;

namespace IMG_AsyncImgAcqMultiCamera
{
    class Program
    {
        /// <summary>
        /// Serves both cameras, and since sender is never read, the printed output does not say
        /// which camera produced a frame.
        /// </summary>
        static void ImageListener(object sender, EvtImgData e)
        {
            if (e is null)
            {
                System.Console.WriteLine("\n\nEvtImgData is null\n");
                return;
            }
            else
            {
                System.Console.WriteLine("\n\n=====================\n");
                // The size is printed in hexadecimal, so an ImageSize of 4096 prints as Size
                // [1000].
                System.Console.WriteLine("Size [{0:X}]\n", e.ImageSize);

                var img = e.ImageBase;
                if (img != null && img.Length > 0)
                {
                    System.Console.WriteLine(string.Format("DATA[{0:X}]", img[0]));
                    System.Console.WriteLine(string.Format("DATA[{0:X}]", img[1]));
                    System.Console.WriteLine(string.Format("DATA[{0:X}]", img[2]));
                    System.Console.WriteLine("");
                }

                // ReleaseImage runs only after the bytes taken from ImageBase have been printed,
                // and it is skipped entirely when e is null.
                e.ReleaseImage();
            }
        }

        static void Main(string[] args)
        {
            CameraManager cameraManager = new CameraManager();
            uint cameraNum = cameraManager.GetNumCameras();
            if (cameraNum == 0)
            {
                System.Console.WriteLine("ERROR: Invalid camera number !!");
                return;
            }

            string cameraId1 = cameraManager.GetCameraID(0);
            if (cameraId1.Length == 0)
            {
                System.Console.WriteLine("ERROR: Invalid camera ID !!");
                return;
            }
            Camera camera1 = cameraManager.GetCamera(cameraId1);

            string cameraId2 = cameraManager.GetCameraID(1);
            Camera camera2 = cameraManager.GetCamera(cameraId2);

            // Both handlers are attached before any AcquisitionStart or StartAcq call, so they are
            // already registered when acquisition begins.
            camera1.EvtImageReady += ImageListener;
            camera2.EvtImageReady += ImageListener;

            CameraConfigure configure1 = camera1.GetCameraConfigure();
            if (configure1 is null)
            {
                System.Console.WriteLine("ERROR: Invalid ICamConfigure !!");
                return;
            }

            CameraConfigure configure2 = camera2.GetCameraConfigure();
            if (configure2 is null)
            {
                System.Console.WriteLine("ERROR: Invalid ICamConfigure !!");
                return;
            }

            if (configure1.TLParamsLocked is null)
            {
                System.Console.WriteLine("ERROR: Invalid TLParamsLocked node !!");
                return;
            }
            if (configure2.TLParamsLocked is null)
            {
                System.Console.WriteLine("ERROR: Invalid TLParamsLocked node !!");
                return;
            }
            // TLParamsLocked is set on both cameras before AcquisitionMode is written and
            // AcquisitionStart is executed, and it is reset to 0 at the very end of Main.
            configure1.TLParamsLocked.Value = 1;
            configure2.TLParamsLocked.Value = 1;

            if (configure1.AcquisitionMode is null)
            {
                System.Console.WriteLine("ERROR: Invalid AcquisitionMode node !!");
                return;
            }
            if (configure2.AcquisitionMode is null)
            {
                System.Console.WriteLine("ERROR: Invalid AcquisitionMode node !!");
                return;
            }
            configure1.AcquisitionMode.Value = 2;
            configure2.AcquisitionMode.Value = 2;

            if (configure1.AcquisitionStart is null)
            {
                System.Console.WriteLine("ERROR: Invalid AcquisitionStart node !!");
                return;
            }
            if (configure2.AcquisitionStart is null)
            {
                System.Console.WriteLine("ERROR: Invalid AcquisitionStart node !!");
                return;
            }
            configure1.AcquisitionStart.Execute();
            configure2.AcquisitionStart.Execute();

            camera1.StartAcq(10);
            camera2.StartAcq(10);

            // Checks once a second for a waiting key; the key is never read, so it stays in the
            // console input buffer after the loop ends.
            do
            {
                Thread.Sleep(1000);
            } while (!System.Console.KeyAvailable);

            if (configure1.AcquisitionStop is null)
            {
                System.Console.WriteLine("ERROR: Invalid AcquisitionStop node !!");
                return;
            }
            if (configure2.AcquisitionStop is null)
            {
                System.Console.WriteLine("ERROR: Invalid AcquisitionStop node !!");
                return;
            }
            configure1.AcquisitionStop.Execute();
            configure2.AcquisitionStop.Execute();

            // StopAcq follows AcquisitionStop on each camera, the reverse of the start order where
            // AcquisitionStart runs before StartAcq.
            camera1.StopAcq();
            camera2.StopAcq();
            configure1.TLParamsLocked.Value = 0;
            configure2.TLParamsLocked.Value = 0;
        }
    }
}
