/*
 * Opens the first camera the CameraManager reports and configures its digital input 1 and counter
 * 1 through node objects. Each step fetches a node and prints an error and returns if the node is
 * null; otherwise it writes a value and reads values back. DIInterruptListener is attached to
 * EvtDiInterrupt before the input's interrupt node is written. Main then flips the input's invert
 * node once a second until a key is pressed, while the handler prints each event's state and
 * trigger edge for input 1.
 */
using CamNaviCtrl;
using System;
using System.Threading;

namespace DIO_DioConfiguration
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            CameraManager pCamManager = new CameraManager();

            // With no cameras there is no index 0 to open, so the program stops here.
            uint numOfCam = pCamManager.GetNumCameras();
            if (0 == numOfCam)
            {
                System.Console.WriteLine("ERROR: Invalid camera number !!");
                return;
            }

            // Only camera index 0 is used, and an empty ID string counts as a failure.
            string cameraID = pCamManager.GetCameraID(0);
            if (0 == cameraID.Length)
            {
                System.Console.WriteLine("ERROR: Invalid camera ID !!");
                return;
            }

            Camera camera = pCamManager.GetCamera(cameraID);
            if (null == camera)
            {
                System.Console.WriteLine("ERROR: Invalid ICamera !!");
                return;
            }

            //Register the event handler for isnap data on the DI_INTERRUPT event.
            camera.EvtDiInterrupt += new EventHandler<EvtDiSnapData>(
                DIInterruptListener);

            // Index 1 selects the input configured below, and the handler passes the same index 1
            // to GetState and GetTriggerEdge.
            DigitalInput DI = camera.GetDigitalInput(1);
            if (null == DI)
            {
                System.Console.WriteLine("ERROR: Invalid digitalInput !!");
                return;
            }

            NodeEnum pDiToeTriggerEdgeNode = DI.GetDiToeTriggerEdge();
            if (null == pDiToeTriggerEdgeNode)
            {
                System.Console.WriteLine("ERROR: Invalid diToeTriggerEdge !!");
                return;
            }
            pDiToeTriggerEdgeNode.Value = 1;
            // Reading Value right after the write shows what the node holds once the write is
            // done.
            long diToeTriggerEdgeValue = pDiToeTriggerEdgeNode.Value;

            NodeInt pDiDebouncerNode = DI.GetDiDebouncer();
            if (null == pDiDebouncerNode)
            {
                System.Console.WriteLine("ERROR: Invalid diDebouncer !!");
                return;
            }
            pDiDebouncerNode.Value = 1;
            long diDebouncerValue = pDiDebouncerNode.Value;
            // Max and Min report the range the debouncer node accepts; the value 1 above is
            // written without comparing it to them.
            long diDebouncerMax = pDiDebouncerNode.Max;
            long diDebouncerMin = pDiDebouncerNode.Min;

            NodeBool pDiInputValueNode = DI.GetDiInputValue();
            if (null == pDiInputValueNode)
            {
                System.Console.WriteLine("ERROR: Invalid diIntput !!");
                return;
            }
            // The input's current level is only read here, never written.
            bool diInputValue = pDiInputValueNode.Value;

            // Counter 1 is set up node by node: its mode, invert and trigger edge enums and its
            // delay and pulse width integers are each written with 1.
            Counter pCounter = camera.GetCounter(1);
            if (null == pCounter)
            {
                System.Console.WriteLine("ERROR: Invalid counter !!");
                return;
            }

            NodeEnum pCntModeNode = pCounter.GetMode();
            if (null == pCntModeNode)
            {
                System.Console.WriteLine("ERROR: Invalid cntMode !!");
                return;
            }
            pCntModeNode.Value = 1;
            long cntModeValue = pCntModeNode.Value;

            NodeEnum pCntInvertNode = pCounter.GetInvert();
            if (null == pCntInvertNode)
            {
                System.Console.WriteLine("ERROR: Invalid cntInvert !!");
                return;
            }
            pCntInvertNode.Value = 1;
            long cntInvertValue = pCntInvertNode.Value;

            NodeEnum pCntTriggerEdgeNode = pCounter.GetTriggerEdge();
            if (null == pCntTriggerEdgeNode)
            {
                System.Console.WriteLine("ERROR: Invalid cntTriggerEdge !!");
                return;
            }
            pCntTriggerEdgeNode.Value = 1;
            long cntTriggerEdgeValue = pCntTriggerEdgeNode.Value;

            NodeInt pCntDelayNode = pCounter.GetDelay();
            if (null == pCntDelayNode)
            {
                System.Console.WriteLine("ERROR: Invalid cntDelay !!");
                return;
            }
            pCntDelayNode.Value = 1;
            long cntDelayValue = pCntDelayNode.Value;
            long cntDelayMax = pCntDelayNode.Max;
            long cntDelayMin = pCntDelayNode.Min;

            NodeInt pDoPulseWidthNode = pCounter.GetPulseWidth();
            if (null == pDoPulseWidthNode)
            {
                System.Console.WriteLine("ERROR: Invalid DoPulseWidth !!");
                return;
            }
            pDoPulseWidthNode.Value = 1;
            long doPulseWidthValue = pDoPulseWidthNode.Value;
            long doPulseWidthMax = pDoPulseWidthNode.Max;
            long doPulseWidthMin = pDoPulseWidthNode.Min;

            NodeBool pDoOutput = pCounter.GetOutputValue();
            if (null == pDoOutput)
            {
                System.Console.WriteLine("ERROR: Invalid DoOutput !!");
                return;
            }
            // The output value is read and never written.
            bool doOutputValue = pDoOutput.Value;

            NodeEnum pDiInterruptNode = DI.GetDiInterrupt();
            if (null == pDiInterruptNode)
            {
                System.Console.WriteLine("ERROR: Invalid DiInterrupt !!");
                return;
            }
            // The input's interrupt node is written only after the handler is attached and the
            // counter is fully configured.
            pDiInterruptNode.Value = 1;

            NodeEnum pDiIntTriggerEdgeNode = DI.GetDiIntTriggerEdge();
            if (null == pDiIntTriggerEdgeNode)
            {
                System.Console.WriteLine("ERROR: Invalid DiIntTriggerEdge !!");
                return;
            }
            // The interrupt trigger edge gets 3, while every other enum node in Main gets 1.
            pDiIntTriggerEdgeNode.Value = 3;

            NodeEnum pDiInvert = DI.GetDiInvert();
            if (null == pDiInvert)
            {
                System.Console.WriteLine("ERROR: Invalid DiInvert !!");
                return;
            }

            // Each pass sleeps one second, writes 0, sleeps again and writes 1, so a cycle takes
            // about two seconds. KeyAvailable is checked only after both writes, so a key press
            // ends the loop when the current cycle finishes and leaves the key unread.
            do
            {
                Thread.Sleep(1000);
                pDiInvert.Value = 0;
                Thread.Sleep(1000);
                pDiInvert.Value = 1;
            } while (!System.Console.KeyAvailable);
        }

        /// <summary>
        /// Runs each time the camera raises EvtDiInterrupt. It prints the state and trigger edge
        /// for index 1, the input that Main configures.
        /// </summary>
        private static void DIInterruptListener(object sender, EvtDiSnapData e)
        {
            System.Console.WriteLine("\n\nMy DI interrupt Process !!");
            System.Console.WriteLine("State = [{0}]", e.GetState(1));
            System.Console.WriteLine("TriggerEdge = [{0}]", e.GetTriggerEdge(1));
            System.Console.WriteLine("DI Interrupt is found");
            System.Console.WriteLine("Please press any key to quit !");
        }
    }
}
