using System;
using CamNaviCtrl;

namespace IMG_SyncImageAcquisition
{
    class Program
    {
        static void Main(string[] args)
        {
            CamNaviCtrl.CameraManager camManager = new CamNaviCtrl.CameraManager();
            
            uint num = camManager.GetNumCameras();
            // Only camera index 0 is used below, so any count of one or more passes.
            if (0 == num)
            {
                Console.WriteLine("ERROR: Invalid camera number !!");
                return ;
            }

            String camID = camManager.GetCameraID(0);
            if(camID.Length == 0)
            {
                Console.WriteLine("ERROR: Invalid camera ID !!");
                return;
            }

            //----------------------------------------------
            // manage camera
            //----------------------------------------------
            CamNaviCtrl.Camera cam = camManager.GetCamera(camID);
            if (null == cam)
            {
                Console.WriteLine("ERROR: Invalid ICamera !!");
                return;
            }

            // get configure interface
            CamNaviCtrl.CameraConfigure camConf = cam.GetCameraConfigure();
            if (null == camConf)
            {
                Console.WriteLine("ERROR: Invalid ICamConfigure !!");
                return;
            }

            //======================================================================
            // (1) CAMERA PARAMETER SETUP - TRANSPORT LAYER (a) Transport Layer Setup
            //======================================================================

            // enable GenICam transport layer control write permission
            // !!!!! MUST BE LOCKED AFTER OPERATION !!!!!
            if (null == camConf.TLParamsLocked)
            {
                Console.WriteLine("ERROR: Invalid TLParamsLocked node !!");
                return;
            }
            // Value 1 locks transport layer parameters while the camera streams; the normal end
            // sets it back to 0, but leaving early does not undo it.
            camConf.TLParamsLocked.Value = 1L;
            

            //======================================================================
            // (2) CAMERA PARAMETER SETUP - USER SET (c) Acquisition and Trigger Control
            //======================================================================

            // (2) acquisition mode set as continuous
            // !!!!! ready to start acquisition command once acquisition start execute cmd !!!!!
            if (null == camConf.AcquisitionMode)
            {
                Console.WriteLine("ERROR: Invalid AcquisitionMode node !!");
                return;
            }
            // Value 2 selects the continuous acquisition mode entry on this node; it must be set
            // before AcquisitionStart is executed.
            camConf.AcquisitionMode.Value = 2L;

            // (3) command acquisition start
            // !!!!! acquisition start command from host application to device !!!!!
            if (null == camConf.AcquisitionStart)
            {
                Console.WriteLine("ERROR: Invalid AcquisitionStart node !!");
                return;
            }
            camConf.AcquisitionStart.Execute();

            //----------------------------------------------
            // start acquisition with default IMAGE DATA attaching mode - Stream port 0: EVT_REF_USER_HEAP
            // CONTacq mode -> contact data buffer space which will be save received image data
            // image might be missed if there are no more data buffer space to be filled when new image dataa arrived
            //----------------------------------------------
            cam.StartAcq(10);

            //----------------------------------------------
            // begin acquisition loop
            //----------------------------------------------
            const int DEFAULT_TIMEOUT = 1000; // wait for image data up to 1000 milliseconds

            // Runs at least once and checks for a key only after each wait, so stopping can lag
            // the key press by up to DEFAULT_TIMEOUT (1000 ms). The key is never read, so it stays
            // in the console input buffer.
            do 
            {
                // get image instance - EvtImgData
                EvtImgData evtImgData = cam.GetImage(DEFAULT_TIMEOUT);
                // A null result is taken as no image within the timeout; the loop then simply
                // waits again.
                if (null != evtImgData)
                {
                    Console.WriteLine("\n\n=====================\n");
                    // Size is printed in hexadecimal, so 0x4B000 means 307200 bytes.
                    Console.WriteLine("Size [{0:X}]\n", evtImgData.ImageSize);

                    // get image data pointer
                    byte[] pData = evtImgData.ImageBase;
                    if(null != pData && pData.Length > 0 )
                    {
                        // print out the first bytes of the image data
                        Console.WriteLine(string.Format("DATA[{0:X}]", pData[0]));
                        // The guard only proves at least one byte, yet this reads indexes 1 and 2
                        // as well; a buffer of one or two bytes throws IndexOutOfRangeException
                        // here.
                        Console.WriteLine(string.Format("DATA[{0:X}]", pData[1]));
                        Console.WriteLine(string.Format("DATA[{0:X}]", pData[2]));
                    }
                     
                    // finally, release current image data space which is filled with received data
                    evtImgData.ReleaseImage();
                }
            } while (!Console.KeyAvailable);//stop the taking pictures when input key on keyboard

            //======================================================================
            // close camera : stop image acquisition
            //======================================================================

            //======================================================================
            // (1) Stop sending images by AcquisitionStop
            //======================================================================

            // close thread and free buffers and settings 
            // !!! Must invoke these under acquisition stop !!!!
            if (null == camConf.AcquisitionStop)
            {
                // Returning here skips StopAcq, so host side acquisition is left running.
                Console.WriteLine("ERROR: Invalid AcquisitionStop node !!");
                return;
            }
            // Stops the device sending before StopAcq frees the host threads and buffers, as the
            // comment above requires.
            camConf.AcquisitionStop.Execute();


            //======================================================================
            // (3) close image acquisition ASYNCHRONOUS
            //======================================================================

            // close thread and free buffers and settings 
            cam.StopAcq();
            camConf.TLParamsLocked.Value = 0L;
        }
    }
}
