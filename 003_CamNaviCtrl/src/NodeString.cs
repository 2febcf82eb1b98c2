using System;
using System.Text;

namespace CamNaviCtrl
{
    /// <summary>
    /// Helper ฝั่ง managed สำหรับ "ฟีเจอร์แบบ String"
    /// - ห่อ API read/write ของสตริงฝั่ง native ให้ใช้ง่ายด้วย property: Value, MaxLength
    /// </summary>
    public class NodeString
    {
        // พอยน์เตอร์ของอ็อบเจกต์ Node ฝั่ง Native ที่อ้างถึงฟีเจอร์สตริงนี้
        private IntPtr m_pNode;

        /// <summary>
        /// Constructor: รับพอยน์เตอร์ของโหนดฟีเจอร์ (void*) เข้ามาเก็บไว้
        /// </summary>
        public NodeString(IntPtr pNode)
        {
            // A zero pointer is accepted; the methods then fall back to defaults instead of
            // throwing.
            m_pNode = pNode;
        }

        /// <summary>
        /// เขียนค่าสตริงไปยังฟีเจอร์ (CN_SetStringValue)
        /// </summary>
        public GC_ERROR SetValue(string sValue)
        {
            GC_ERROR emStatus = GC_ERROR.GC_ERR_SUCCESS;

            // A null sValue throws here, before the native call.
            StringBuilder sParamValue = new StringBuilder(sValue);

            if (m_pNode != System.IntPtr.Zero)
            {
                // The length passed is the count of UTF-16 chars in the managed string, not a byte
                // count.
                emStatus = CamNaviApi.CN_SetStringValue(m_pNode, sParamValue, (UInt64)sValue.Length);
            }

            return emStatus;
        }

        /// <summary>
        /// อ่านค่าสตริงจากฟีเจอร์ (CN_GetStringValue)
        /// </summary>
        public string GetValue()
        {
            StringBuilder sParamValue = null;

            if (m_pNode != System.IntPtr.Zero)
            {
                // ขอขนาดสตริงก่อน: เรียกครั้งแรกส่ง buffer = null เพื่อให้ native เติม length กลับมาใน lReadLength
                UInt64 lReadLength = 0;
                // The first call passes a null builder only so the native side reports the
                // required length.
                CamNaviApi.CN_GetStringValue(m_pNode, sParamValue, ref lReadLength);

                // สร้าง builder ตามความยาวที่อ่านกลับมา
                sParamValue = new StringBuilder((int)lReadLength, (int)lReadLength);

                // เรียกอีกครั้งเพื่ออ่านค่า (native จะเติมข้อความลงใน builder)
                CamNaviApi.CN_GetStringValue(m_pNode, sParamValue, ref lReadLength);
            }

            // With a zero node the builder is still null, and an empty string is returned.
            return (sParamValue == null) ? String.Empty : sParamValue.ToString();
        }

        /// <summary>
        /// อ่าน "ความยาวสูงสุด" ของสตริง (CN_GetStringMaxLength)
        /// </summary>
        public Int64 GetMaxLength()
        {
            Int64 lMaxLength = 0;

            if (m_pNode != System.IntPtr.Zero)
            {
                // Returns 0 when the node pointer is zero.
                lMaxLength = CamNaviApi.CN_GetStringMaxLength(m_pNode);
            }

            return lMaxLength;
        }

        /// <summary>
        /// Property: Value
        /// - get → อ่านจากอุปกรณ์ว่าตอนนี้ค่าคืออะไร
        /// - set → เขียนค่าใหม่ไปที่อุปกรณ์
        /// </summary>
        public string Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                // The status from SetValue is discarded, so a failed write through the property
                // goes unnoticed.
                SetValue(value);
            }
        }

        /// <summary>
        /// Property: MaxLength (อ่านอย่างเดียว)
        /// </summary>
        public Int64 MaxLength
        {
            get
            {
                return GetMaxLength();
            }
        }
    }
}
