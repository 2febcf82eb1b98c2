using System;

namespace CamNaviCtrl
{
    /// <summary>
    /// ห่อฟีเจอร์ของ "Counter/Trigger generator"
    /// - ปรับรูปแบบทริกเกอร์: โหมดการทำงาน, invert, edge ของแหล่งทริกเกอร์, การตั้ง delay/pulse width และการดูสถานะ
    /// - แต่ละเมธอดจะคืน "ออบเจ็กต์โหนด" เพื่อให้อ่าน/กำหนดค่าต่อด้วย API แบบ get/set ตามฟีเจอร์นั้น ๆ
    /// </summary>
    public class Counter
    {
        /// <summary>
        /// Handle to one counter; every getter wraps whatever pointer the native call returns.
        /// </summary>
        private IntPtr m_pCounter; // พอยน์เตอร์อ็อบเจกต์ฝั่ง native (อุปกรณ์/ช่อง counter/trigger generator)

        public Counter(IntPtr pCounter)
        {
            m_pCounter = pCounter;
        }

        /// <summary>
        /// คืนโหนดโหมดการทำงานของ counter
        /// </summary>
        public NodeEnum GetMode()
        {
            IntPtr pNodeEnum = System.IntPtr.Zero;
            // Unlike CardConfigure, a zero pointer is still wrapped, so a missing node is seen
            // only as default values and writes that report success.
            pNodeEnum = CamNaviApi.CN_GetCntMode(m_pCounter);

            NodeEnum enumCntMode = new NodeEnum(pNodeEnum);
            return enumCntMode;
        }

        /// <summary>
        /// คืนโหนด invert → ใช้กลับเฟส/พลิกขั้วสัญญาณของ counter/trigger generator
        /// </summary>
        public NodeEnum GetInvert()
        {
            IntPtr pNodeEnum = System.IntPtr.Zero;
            pNodeEnum = CamNaviApi.CN_GetCntInvert(m_pCounter);

            NodeEnum enumCntInvert = new NodeEnum(pNodeEnum);
            return enumCntInvert;
        }

        /// <summary>
        /// คืนโหนด edge ของแหล่งทริกเกอร์
        /// </summary>
        public NodeEnum GetTriggerEdge()
        {
            IntPtr pNodeEnum = System.IntPtr.Zero;
            pNodeEnum = CamNaviApi.CN_GetCntTriggerEdge(m_pCounter);

            NodeEnum enumEdge = new NodeEnum(pNodeEnum);
            return enumEdge;
        }

        /// <summary>
        /// คืนโหนด "หน่วงเวลา" จากรับทริกเกอร์ถึงเริ่มพัลส์
        /// </summary>
        public NodeInt GetDelay()
        {
            IntPtr pNodeInt = System.IntPtr.Zero;
            // Delay and pulse width are integer nodes; their units and limits come from the node's
            // Min, Max and Inc.
            pNodeInt = CamNaviApi.CN_GetCntDelay(m_pCounter);

            NodeInt intCntDelay = new NodeInt(pNodeInt);
            return intCntDelay;
        }

        /// <summary>
        /// คืนโหนด "ความกว้างพัลส์" ของทริกเกอร์ที่สร้าง
        /// </summary>
        public NodeInt GetPulseWidth()
        {
            IntPtr pNodeInt = System.IntPtr.Zero;
            pNodeInt = CamNaviApi.CN_GetCntPulseWidth(m_pCounter);

            NodeInt intCntPulseWidth = new NodeInt(pNodeInt);
            return intCntPulseWidth;
        }

        /// <summary>
        /// คืนโหนดค่าเอาต์พุตปัจจุบันของ counter/trigger generator
        /// </summary>
        public NodeBool GetOutputValue()
        {
            IntPtr pNodeBool = System.IntPtr.Zero;
            // The counter output level can only be read; NodeBool exposes it as a bool.
            pNodeBool = CamNaviApi.CN_GetCntOutputValue(m_pCounter);

            NodeBool boolCntOutput = new NodeBool(pNodeBool);
            return boolCntOutput;
        }
    }
}
