/*
 * Opens the first camera a CameraManager reports, reaches its card configuration, and programs the
 * card's PWM output and one-shot trigger through nodes looked up by name. Each step of the camera
 * lookup chain is checked, and the program prints an error and returns at the first step that
 * fails. The PWM frequency and duty ratio become high and low periods counted in 50 ns ticks, and
 * the burst width becomes a pulse count. After firing a software trigger, the program waits until
 * a key is pressed, then disables PWM and one-shot.
 */
using System;
using System.Threading;
using CamNaviCtrl;

namespace ZensaLin
{
    class Program
    {
        /// <summary>
        /// Length of one card tick in seconds (50 ns); every period and delay written to the card
        /// is divided by it.
        /// </summary>
        public const double PWMO_RESOLUTION = 50E-9;

        static void Main(string[] args)
        {
            CameraManager cm = new CameraManager();
            // Only camera index 0 is used below, so a count of zero ends the program.
            uint NUM = cm.GetNumCameras();
            
            // Get camera number.
            if (NUM == 0)
            {
                Console.WriteLine("ERROR: Invalid camera number !!");
                return;
            }

            // Get the camera ID.
            String cName = cm.GetCameraID(0);
            if (cName.Length == 0)
            {
                Console.WriteLine("ERROR: Invalid camera ID !!");
                return;
            }

            // Get ICamera object from camera manager.
            Camera cam = cm.GetCamera(cName);
            if (cam == null)
            {
                Console.WriteLine("ERROR: Invalid ICamera !!");
                return;
            }

            // Get ICamConfigure object from ICamera object.
            CameraConfigure camcfg = cam.GetCameraConfigure();
            if (camcfg == null)
            {
                Console.WriteLine("ERROR: Invalid ICamConfigure !!");
                return;
            }

            // Get ICardConfigure object from ICamera object.
            CardConfigure card = cam.GetCardConfigure();
            if (card == null)
            {
                Console.WriteLine("ERROR: Invalid ICardConfigure !!");
                return;
            }

            // With oneshotEnable left at 0, the else branch below is the one that runs.
            uint oneshotEnable = 0, oneshotSource = 0, oneshotGate = 0, oneshotSignalDelay = 0;
            uint pwmOutGate = 0, pwmOutInv = 0;
            uint PWMO_FRQ = 100000;
            double PWMO_PCH = 0.80, PWMO_WIDTH = 0.01;

            // At 100 kHz one period is 10 µs; a 0.80 ratio gives an 8 µs high part and a 2 µs low
            // part.
            double TIMEPERPERIOD = 1.0 / PWMO_FRQ;
            double TIMEPERPERIOD_HIGH = TIMEPERPERIOD * PWMO_PCH;
            double TIMEPERPERIOD_LOW = TIMEPERPERIOD * (1-PWMO_PCH);

            // Adding 0.5 before the cast rounds to the nearest tick: 8 µs / 50 ns = 160 high ticks
            // and 2 µs / 50 ns = 40 low ticks.
            uint PWMO_HighPeriod = (uint)((TIMEPERPERIOD_HIGH / PWMO_RESOLUTION) + 0.5);
            uint PWMO_LowPeriod = (uint)((TIMEPERPERIOD_LOW / PWMO_RESOLUTION) + 0.5);

            // One-shot parameters
            NodeBool oneShotEnableNode = card.GetBoolNode("OneShotEnable");
            NodeEnum oneShotTriggerSourceNode = card.GetEnumNode("OneShotTriggerSource");
            NodeComd oneShotTriggerSoftwareNode = card.GetComdNode("OneShotTriggerSoftware");
            NodeEnum ExternalGateInverterNode = card.GetEnumNode("OneShotExternalGateInverter");
            NodeInt SignalDelayNode = card.GetIntNode("OneShotSignalDelay");
            NodeInt SignalDelayLatchNode = card.GetIntNode("OneShotSignalDelayLatch");

            // PWM parameters
            NodeBool PwmEnableNode = card.GetBoolNode("PwmEnable");
            NodeEnum PwmLevelGateInverterNode = card.GetEnumNode("PwmLevelGateInverter");
            NodeEnum PwmTriggerSourceNode = card.GetEnumNode("PwmTriggerSource");
            NodeInt PwmLowPeriodNode = card.GetIntNode("PwmLowPeriod");
            NodeInt PwmLowPeriodLatchNode = card.GetIntNode("PwmLowPeriodLatch");
            NodeInt PwmHighPeriodNode = card.GetIntNode("PwmHighPeriod");
            NodeInt PwmHighPeriodLatchNode = card.GetIntNode("PwmHighPeriodLatch");
            NodeInt PwmOutputCountNode = card.GetIntNode("PwmOutputCount");
            NodeInt PwmOutputCountLatchNode = card.GetIntNode("PwmOutputCountLatch");
            NodeEnum PwmOutputInverterNode = card.GetEnumNode("PwmOutputInverter");

            PwmHighPeriodNode.SetValue(PWMO_HighPeriod);
            PwmLowPeriodNode.SetValue(PWMO_LowPeriod);
            // Number of whole PWM periods in the 0.01 s width: 0.01 / 10 µs = 1000 pulses.
            uint PwmOutputCount = (uint)(PWMO_WIDTH / TIMEPERPERIOD + 0.5);
            PwmOutputCountNode.SetValue(PwmOutputCount);
            PwmOutputInverterNode.SetValue(pwmOutInv);

            if (oneshotEnable > 0)
            {
                oneShotTriggerSourceNode.SetValue(1);
                ExternalGateInverterNode.SetValue(pwmOutGate);
                PwmEnableNode.SetValue(true);
            }
            else
            {
                PwmTriggerSourceNode.SetValue(0);
                // The delay is taken as seconds and converted to ticks; the value 0 gives 0 ticks.
                uint oneShotDelay = (uint)(oneshotSignalDelay / PWMO_RESOLUTION + 0.5);
                SignalDelayNode.SetValue(oneShotDelay);
                oneShotTriggerSourceNode.SetValue(oneshotSource);
                ExternalGateInverterNode.SetValue(oneshotGate);
                PwmEnableNode.SetValue(true);
                oneShotEnableNode.SetValue(true);
                // The software trigger fires only after the delay, source, gate and both enables
                // have been set.
                oneShotTriggerSoftwareNode.Execute();
            }
            
            // Polls once a second; the pressed key is detected but never read from the input
            // buffer.
            do
                Thread.Sleep(1000);
            while (!Console.KeyAvailable);

            // Turns both outputs off before Main returns.
            PwmEnableNode.SetValue(false);
            oneShotEnableNode.SetValue(false);
        }
    }
}
