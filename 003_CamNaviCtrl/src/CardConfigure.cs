/*
 * Looks up typed feature nodes by name on one native configuration pointer, and reads or writes
 * registers through it. Each Get*Node method copies the name into a StringBuilder and passes it
 * with the stored pointer to the matching CamNaviApi lookup. It returns null when the lookup
 * yields IntPtr.Zero. Otherwise it wraps the pointer in the matching Node class, which then does
 * the reading and writing. Register access goes straight to the native calls with the same
 * pointer. Nothing here checks the stored pointer, so the constructor must be given a valid one
 * before any other call.
 */
using System;
using System.Text;

namespace CamNaviCtrl
{
    // ประกาศ class ชื่อ CardConfigure เพื่อใช้ตั้งค่าการ์ดผ่านโหนดฟีเจอร์
    public class CardConfigure
    {
        /// <summary>
        /// Set once in the constructor and passed unchanged to every native call in this class; no
        /// method here tests it for IntPtr.Zero.
        /// </summary>
        private IntPtr m_pConfigure;   // เก็บ pointer ไปยังอ็อบเจ็กต์/แฮนเดิลของอุปกรณ์

        /// <summary>
        /// Constructor: รับ pointer ของอุปกรณ์แล้วเก็บไว้
        /// </summary>
        public CardConfigure(IntPtr pConfigure)
        {
            // Stored as given, with no validation; a zero pointer is only noticed, if at all, by
            // the native side on the first lookup.
            m_pConfigure = pConfigure;
        }

        /// <summary>
        /// ดึงโหนดประเภท Category ตามชื่อ (เทียบเท่าการอ่านฟีเจอร์โครงสร้าง/โครงหมวด)
        /// </summary>
        public NodeCategory GetCategoryNode(string strNodeName)
        {
            IntPtr pNodeCategory = System.IntPtr.Zero;   // ตัวแปรเก็บพอยน์เตอร์ผลลัพธ์ (เริ่มเป็น null)
            // The name travels to native code as a text buffer; a null strNodeName appends
            // nothing, so the lookup then receives an empty name.
            StringBuilder sbName = new StringBuilder();  // สร้าง StringBuilder สำหรับส่งชื่อโหนด
            sbName.Append(strNodeName);                  // ใส่ชื่อโหนดลงใน buffer

            pNodeCategory = CamNaviApi.CN_GetCardCategoryNode(m_pConfigure, sbName); // เรียก API ฝั่ง native เพื่อให้ได้โหนด Category
            // Returning null here matters because the Node wrappers treat a zero pointer as a
            // silent no-op: for example, NodeBool.SetValue would report GC_ERR_SUCCESS and
            // GetValue would return false without touching the device.
            if (pNodeCategory == IntPtr.Zero) // ถ้าจับไม่เจอหรือเกิดข้อผิดพลาด
            {
                return null;                  // คืน null
            }

            // ห่อพอยน์เตอร์ที่ได้เป็น NodeCategory แล้วคืนออก
            NodeCategory nodeCategory = new NodeCategory(pNodeCategory);
            return nodeCategory;
        }

        /// <summary>
        /// ดึงโหนดประเภท Bool (เช่น สวิตช์เปิด/ปิด)
        /// </summary>
        public NodeBool GetBoolNode(string strNodeName)
        {
            IntPtr pNodeBool = System.IntPtr.Zero;
            StringBuilder sbName = new StringBuilder();
            sbName.Append(strNodeName);

            // Callers must null-check the result before using Value; an unknown name or a failed
            // lookup gives null, not a wrapper.
            pNodeBool = CamNaviApi.CN_GetCardBoolNode(m_pConfigure, sbName);
            if (pNodeBool == IntPtr.Zero)
            {
                return null;
            }

            NodeBool nodeBool = new NodeBool(pNodeBool);
            return nodeBool;
        }

        /// <summary>
        /// ดึงโหนดแบบ Enumeration (ค่าตัวเลือกหลายรายการ เช่น เมนู/โหมด)
        /// </summary>
        public NodeEnum GetEnumNode(string strNodeName)
        {
            IntPtr pNodeEnum = System.IntPtr.Zero;
            StringBuilder sbName = new StringBuilder();
            sbName.Append(strNodeName);

            // Enum values are set and read as Int64 through the returned wrapper, so the caller
            // must know the numeric value of each option.
            pNodeEnum = CamNaviApi.CN_GetCardEnumNode(m_pConfigure, sbName);
            if (pNodeEnum == IntPtr.Zero)
            {
                return null;
            }

            NodeEnum nodeEnum = new NodeEnum(pNodeEnum);
            return nodeEnum;
        }

        /// <summary>
        /// ดึงโหนดจำนวนเต็ม (เช่น ช่วง start/end)
        /// </summary>
        public NodeInt GetIntNode(string strNodeName)
        {
            IntPtr pNodeInt = System.IntPtr.Zero;
            StringBuilder sbName = new StringBuilder();
            sbName.Append(strNodeName);

            // The wrapper's Min, Max and Inc each make a fresh native call, so repeated reads
            // reflect the device's current limits.
            pNodeInt = CamNaviApi.CN_GetCardIntNode(m_pConfigure, sbName);
            if (pNodeInt == IntPtr.Zero)
            {
                return null;
            }

            NodeInt nodeInt = new NodeInt(pNodeInt);
            return nodeInt;
        }

        /// <summary>
        /// ดึงโหนดทศนิยม (เช่น ความเข้ม แสง ฯลฯ)
        /// </summary>
        public NodeFloat GetFloatNode(string strNodeName)
        {
            IntPtr pNodeFloat = System.IntPtr.Zero;
            StringBuilder sbName = new StringBuilder();
            sbName.Append(strNodeName);

            pNodeFloat = CamNaviApi.CN_GetCardFloatNode(m_pConfigure, sbName);
            if (pNodeFloat == IntPtr.Zero)
            {
                return null;
            }

            NodeFloat nodeFloat = new NodeFloat(pNodeFloat);
            return nodeFloat;
        }

        /// <summary>
        /// ดึงโหนดคำสั่ง (Command) เช่น เริ่มการเซ็ต/สั่งอะคิวิชั่น/รีเซ็ต
        /// </summary>
        public NodeComd GetComdNode(string strNodeName)
        {
            IntPtr pNodeComd = System.IntPtr.Zero;
            StringBuilder sbName = new StringBuilder();
            sbName.Append(strNodeName);

            // Execute on the returned node only starts the command; completion is polled
            // separately through IsDone.
            pNodeComd = CamNaviApi.CN_GetCardComdNode(m_pConfigure, sbName);
            if (pNodeComd == IntPtr.Zero)
            {
                return null;
            }

            NodeComd nodeComd = new NodeComd(pNodeComd);
            return nodeComd;
        }

        /// <summary>
        /// ดึงโหนดสตริง (เช่น ข้อความ/พาธ/ชื่ออุปกรณ์)
        /// </summary>
        public NodeString GetStringNode(string strNodeName)
        {
            IntPtr pNodeString = System.IntPtr.Zero;
            StringBuilder sbName = new StringBuilder();
            sbName.Append(strNodeName);

            // Each read of Value on the returned NodeString makes two native calls, one for the
            // length and one for the text.
            pNodeString = CamNaviApi.CN_GetCardStringNode(m_pConfigure, sbName);
            if (pNodeString == IntPtr.Zero)
            {
                return null;
            }

            NodeString nodeString = new NodeString(pNodeString);
            return nodeString;
        }

        /// <summary>
        /// อ่านข้อมูลจาก Register
        /// </summary>
        public GC_ERROR ReadRegData(UInt64 iAddress, out UInt32 pBuffer, out UInt64 iSize)
        {
            // The native result code is returned unchanged; use pBuffer and iSize only when it
            // equals GC_ERR_SUCCESS.
            return CamNaviApi.CN_ReadRegData(m_pConfigure, iAddress, out pBuffer, out iSize);
        }

        /// <summary>
        /// เขียนข้อมูลลง Register
        /// </summary>
        public GC_ERROR WriteRegData(UInt64 iAddress, ref UInt32 pBuffer, ref UInt64 iSize)
        {
            // The ref parameters carry the caller's value and size straight through to the native
            // write.
            return CamNaviApi.CN_WriteRegData(m_pConfigure, iAddress, ref pBuffer, ref iSize);
        }
    }
}
