using System;
using System.Text;

namespace CamNaviCtrl
{
    /// <summary>
    /// Node ที่ทำหน้าที่เป็น "หมวด (Category)" สำหรับรวมหลายฟีเจอร์
    /// - ใช้เป็น container แล้ว enumerate ฟีเจอร์ภายใน (index-based)
    /// </summary>
    public class NodeCategory
    {
        /// <summary>
        /// Every method tests this for zero and returns a default instead of calling into native
        /// code.
        /// </summary>
        private IntPtr m_pNode;  // พอยน์เตอร์อ็อบเจ็กต์โหนดในฝั่ง native

        /// <summary>
        /// Constructor: รับ pointer ของ Category node เพื่อเข้าถึงรายการฟีเจอร์ภายใน
        /// </summary>
        public NodeCategory(IntPtr pNode)
        {
            m_pNode = pNode;
        }

        /// <summary>
        /// นับจำนวนฟีเจอร์ภายใต้หมวดนี้
        /// </summary>
        public UInt32 GetNumFeatures()
        {
            UInt32 iNumFeatures = 0;
            if (m_pNode != System.IntPtr.Zero)
            {
                // A zero node yields a count of 0, so a loop over features simply runs no
                // iterations.
                iNumFeatures = CamNaviApi.CN_GetNumFeatures(m_pNode);
            }
            return iNumFeatures;
        }

        /// <summary>
        /// ดึงชื่อฟีเจอร์ของ index ที่ระบุ
        /// </summary>
        public string GetFeatureName(UInt32 index)
        {
            // Names longer than 1024 characters are limited by what the native side writes into
            // this capacity; the two sizes must stay equal.
            StringBuilder sName = new StringBuilder(1024); // ตัวรับชื่อฟีเจอร์ (เตรียมขนาดมาตรฐาน)
            UInt32 iMaxLength = 1024;                      // ขนาด buffer ที่อนุญาต

            if (m_pNode != System.IntPtr.Zero)
            {
                CamNaviApi.CN_GetFeatureName(m_pNode, index, sName, iMaxLength);
            }

            // With a zero node, or a native call that writes nothing, the result is an empty
            // string.
            return sName.ToString();
        }

        /// <summary>
        /// ดึง "ชนิดฟีเจอร์" (int/bool/float/string/enum/command/category)
        /// ของฟีเจอร์ที่ index นั้น ๆ
        /// </summary>
        public EFeatureType GetFeatureType(UInt32 index)
        {
            // featureIUnknow is the result whenever no native node is available.
            EFeatureType emFeatureType = EFeatureType.featureIUnknow;

            if (m_pNode != System.IntPtr.Zero)
            {
                emFeatureType = CamNaviApi.CN_GetFeatureType(m_pNode, index);
            }
            return emFeatureType;
        }
    }
}
