using System;

namespace CamNaviCtrl
{
    /// <summary>
    /// ห่อฟีเจอร์ของ "Digital Input (DI)"
    /// - จะคืน "node object" เพื่อให้อ่าน/กำหนดค่าต่อด้วย API แบบ ctrl (get/set)
    /// </summary>
    public class DigitalInput
    {
        /// <summary>
        /// Handle to a digital input; the getters below pass it to native code without checking it
        /// for zero.
        /// </summary>
        private IntPtr m_pDigitalInput; // พอยน์เตอร์อ็อบเจกต์ฝั่ง native (อุปกรณ์ DI)

        public DigitalInput(IntPtr pDigitalInput)
        {
            m_pDigitalInput = pDigitalInput;
        }

        /// <summary>
        /// คืนโหนดการตั้งค่า interrupt ของ DI
        /// </summary>
        public NodeEnum GetDiInterrupt()
        {
            IntPtr pNodeEnum = System.IntPtr.Zero;
            // A zero result is not mapped to null: the wrapper is still returned, and its reads
            // give defaults while its writes report success.
            pNodeEnum = CamNaviApi.CN_GetDiInterrupt(m_pDigitalInput);

            NodeEnum enumDiInterrupt = new NodeEnum(pNodeEnum);
            return enumDiInterrupt;
        }

        /// <summary>
        /// คืนโหนดการตั้งค่า "กลับเฟส (invert)" ของ DI
        /// </summary>
        public NodeEnum GetDiInvert()
        {
            IntPtr pNodeEnum = System.IntPtr.Zero;
            pNodeEnum = CamNaviApi.CN_GetDiInvert(m_pDigitalInput);

            NodeEnum enumDiInvert = new NodeEnum(pNodeEnum);
            return enumDiInvert;
        }

        /// <summary>
        /// คืนโหนด edge ของสัญญาณสำหรับ interrupt
        /// </summary>
        public NodeEnum GetDiIntTriggerEdge()
        {
            IntPtr pNodeEnum = System.IntPtr.Zero;
            pNodeEnum = CamNaviApi.CN_GetDiIntTriggerEdge(m_pDigitalInput);

            NodeEnum enumDiEdge = new NodeEnum(pNodeEnum);
            return enumDiEdge;
        }

        /// <summary>
        /// คืนโหนด edge ของสัญญาณสำหรับ TOE trigger
        /// </summary>
        public NodeEnum GetDiToeTriggerEdge()
        {
            IntPtr pNodeEnum = System.IntPtr.Zero;
            pNodeEnum = CamNaviApi.CN_GetDiToeTriggerEdge(m_pDigitalInput);

            NodeEnum enumDiEdge = new NodeEnum(pNodeEnum);
            return enumDiEdge;
        }

        /// <summary>
        /// คืนโหนด debouncer → ตัดสัญญาณรบกวน/กระดก เพื่อให้อ่านค่าที่เสถียรขึ้น
        /// </summary>
        public NodeInt GetDiDebouncer()
        {
            IntPtr pNodeInt = System.IntPtr.Zero;
            // Debounce is exposed as an integer node; its unit is defined by the native side.
            pNodeInt = CamNaviApi.CN_GetDiDebouncer(m_pDigitalInput);

            NodeInt intDiDebouncer = new NodeInt(pNodeInt);
            return intDiDebouncer;
        }

        /// <summary>
        /// คืนโหนดค่าอินพุต → อ่าน "สถานะระดับสัญญาณปัจจุบัน" ของ DI
        /// </summary>
        public NodeBool GetDiInputValue()
        {
            IntPtr pNodeBool = System.IntPtr.Zero;
            // Reads the live input level through a NodeBool, which returns false if the node
            // pointer is zero.
            pNodeBool = CamNaviApi.CN_GetDiInputValue(m_pDigitalInput);

            NodeBool boolDiInputValue = new NodeBool(pNodeBool);
            return boolDiInputValue;
        }
    }
}
