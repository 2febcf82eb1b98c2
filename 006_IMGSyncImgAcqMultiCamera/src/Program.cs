/*
 * Streams images from two cameras at once until a key is pressed, and prints each image's size and
 * first bytes. Both cameras are set up in the same order through their configure objects: lock the
 * TL parameters, set the acquisition mode, then run the AcquisitionStart command. StartAcq is then
 * called on each camera. A polling loop reads an image from the first camera and, only after that
 * succeeds, one from the second. On exit both cameras are stopped, first with the AcquisitionStop
 * command and then with StopAcq, and their TL parameters are unlocked.
 */
using System;
using CamNaviCtrl;


namespace IMG_SyncImgAcqMultiCamera
{
    class Program
    {
        static void Main(string[] args)
        {
            //
            // Get the Camera and Configure instances
            //
            CameraManager mgr = new CameraManager();
            // With no cameras found the program ends before it opens any camera.
            uint count = mgr.GetNumCameras();
            if (count == 0)
            {
                Console.WriteLine("ERROR: Invalid camera number !!");
                return;
            }

            string id0 = mgr.GetCameraID(0);
            // An empty ID for index 0 ends the program before either camera is fetched from the
            // manager.
            if(id0.Length == 0)
            {
                Console.WriteLine("ERROR: Invalid camera ID !!");
                return;
            }

            //
            // Get the Camera
            //
            Camera camera1 = mgr.GetCamera(id0);

            //
            // Get the Camera
            //
            string id1 = mgr.GetCameraID(1);
            Camera camera2 = mgr.GetCamera(id1);

            //
            // Get the Configure
            //
            CameraConfigure conf1 = camera1.GetCameraConfigure();
            // Both configure objects must exist, because every later step is applied to the pair.
            if (conf1 == null)
            {
                Console.WriteLine("ERROR: Invalid ICamConfigure !!");
                return;
            }

            CameraConfigure conf2 = camera2.GetCameraConfigure();
            if (conf2 == null)
            {
                Console.WriteLine("ERROR: Invalid ICamConfigure !!");
                return;
            }

            //
            // Lock the TL parameters
            //
            if (conf1.TLParamsLocked == null)
            {
                Console.WriteLine("ERROR: Invalid TLParamsLocked node !!");
                return;
            }

            if (conf2.TLParamsLocked == null)
            {
                Console.WriteLine("ERROR: Invalid TLParamsLocked node !!");
                return;
            }

            // Value 1 is written here and reset to 0 only at the very end, after both cameras have
            // stopped.
            conf1.TLParamsLocked.Value = 1;
            conf2.TLParamsLocked.Value = 1;

            //
            // Set AcqMode
            //
            if (conf1.AcquisitionMode == null)
            {
                Console.WriteLine("ERROR: Invalid AcquisitionMode node !!");
                return;
            }

            if (conf2.AcquisitionMode == null)
            {
                Console.WriteLine("ERROR: Invalid AcquisitionMode node !!");
                return;
            }

            // Both cameras get the same mode value while their parameters are locked and before
            // AcquisitionStart runs.
            conf1.AcquisitionMode.Value = 2;
            conf2.AcquisitionMode.Value = 2;

            //
            // AcqStart
            //
            if (conf1.AcquisitionStart == null)
            {
                Console.WriteLine("ERROR: Invalid AcquisitionStart node !!");
                return;
            }

            if (conf2.AcquisitionStart == null)
            {
                Console.WriteLine("ERROR: Invalid AcquisitionStart node !!");
                return;
            }

            // The AcquisitionStart command runs on both configure objects before StartAcq is
            // called on either camera, and both cameras get the same StartAcq argument.
            conf1.AcquisitionStart.Execute();
            conf2.AcquisitionStart.Execute();

            //
            // IMG Ch.0 StartAcq
            // IMG Ch.1 StartAcq
            //
            camera1.StartAcq(10);
            camera2.StartAcq(10);

            // Console.KeyAvailable is checked only at the end of each pass, so a key press takes
            // effect after the current GetImage calls return.
            do
            {
                // When this returns null the whole pass is skipped, so the second camera is read
                // only after the first one delivers an image.
                EvtImgData imgdat = camera1.GetImage(1000);
                if(imgdat != null)
                {
                    //
                    //  IMG Ch.0 get succeeds
                    //
                    Console.WriteLine("\n\n=====================\n");
                    // The size is printed in hexadecimal.
                    Console.WriteLine("Size [{0:X}]\n", imgdat.ImageSize);
                    byte[] data = imgdat.ImageBase;
                    if (data != null && data.Length > 0)
                    {
                        // The first three bytes are printed in hex as a quick look at the pixel
                        // data.
                        Console.WriteLine(string.Format("DATA[{0:X}]", data[0]));
                        Console.WriteLine(string.Format("DATA[{0:X}]", data[1]));
                        Console.WriteLine(string.Format("DATA[{0:X}]", data[2]));
                    }

                    //
                    // IMG Release
                    //
                    imgdat.ReleaseImage();

                    //
                    // IMG Ch.1 GetImage
                    //
                    EvtImgData imgdat2 = camera2.GetImage(1000);
                    // The second image is released inside this block, so ReleaseImage is called
                    // only for a non-null result.
                    if (imgdat2 != null)
                    {
                        //
                        //  IMG Ch.1 get succeeds
                        //
                        Console.WriteLine("\n\n=====================\n");
                        Console.WriteLine("Size [{0:X}]\n", imgdat2.ImageSize);
                        byte[] data2 = imgdat2.ImageBase;
                        if (data2 != null && data2.Length > 0)
                        {
                            Console.WriteLine(string.Format("DATA[{0:X}]", data2[0]));
                            Console.WriteLine(string.Format("DATA[{0:X}]", data2[1]));
                            Console.WriteLine(string.Format("DATA[{0:X}]", data2[2]));
                        }

                        // Img Release
                        imgdat2.ReleaseImage();
                    }
                }
            } while (!Console.KeyAvailable);

            //
            // AcqStop
            //
            if (conf1.AcquisitionStop == null)
            {
                // Both stop nodes are checked before either stop command runs.
                Console.WriteLine("ERROR: Invalid AcquisitionStop node !!");
                return;
            }

            if (conf2.AcquisitionStop == null)
            {
                Console.WriteLine("ERROR: Invalid AcquisitionStop node !!");
                return;
            }

            // The AcquisitionStop commands go to both cameras before StopAcq is called on either,
            // the same order as at start.
            conf1.AcquisitionStop.Execute();
            conf2.AcquisitionStop.Execute();

            //
            // IMG StopAcq
            //
            camera1.StopAcq();
            camera2.StopAcq();
            // The parameters are unlocked last, once both cameras have stopped.
            conf1.TLParamsLocked.Value = 0;
            conf2.TLParamsLocked.Value = 0;
        }
    }
}
