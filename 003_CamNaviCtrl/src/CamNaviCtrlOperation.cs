using System;
using System.Runtime.InteropServices;

namespace CamNaviCtrl
{
    #region EventData
    /// <summary>ข้อมูลอีเวนต์: กล้องถูกเชื่อมต่อ (Connected)</summary>
    public class EvtConnectData : EventArgs
    {
        /// <summary>สร้างตัวแทนอีเวนต์ Connected (เปล่า ไม่มี payload เพิ่มเติม)</summary>
        public EvtConnectData()
        {
        }
    }

    /// <summary>ข้อมูลอีเวนต์: กล้องถูกถอด/หลุดการเชื่อมต่อ (Disconnected)</summary>
    public class EvtDisconnectData : EventArgs
    {
        /// <summary>สร้างตัวแทนอีเวนต์ Disconnected (เปล่า ไม่มี payload เพิ่มเติม)</summary>
        public EvtDisconnectData()
        {
        }
    }

    /// <summary>ข้อมูลอีเวนต์: สแนปช็อตสถานะของ DI</summary>
    public class EvtDiSnapData : EventArgs
    {
        /// <summary>
        /// The pointer is owned by the native side and read only while the event's data remains
        /// valid.
        /// </summary>
        private IntPtr m_pDiSnap; // พอยน์เตอร์จาก SDK ที่ชี้ไปยังข้อมูลสถานะ DI

        /// <summary>สร้างตัวแทนอีเวนต์ DI ด้วยพอยน์เตอร์</summary>
        public EvtDiSnapData(IntPtr pDiSnap)
        {
            m_pDiSnap = pDiSnap;
        }

        /// <summary>อ่านสถานะของพอร์ต DI ที่ระบุ (คืน 0 ถ้าไม่มีข้อมูล)</summary>
        public UInt32 GetState(UInt32 iPortNo)
        {
            // A zero pointer yields 0, which cannot be told apart from a real state of 0.
            if (m_pDiSnap == System.IntPtr.Zero)
            {
                return 0;
            }

            // The port number is not range checked here; the native call decides what an invalid
            // port returns.
            return CamNaviApi.CN_GetDiSnapState(m_pDiSnap, iPortNo);
        }

        /// <summary>อ่าน edge ของสัญญาณที่พอร์ต DI ที่ระบุ (คืน 0 ถ้าไม่มีข้อมูล)</summary>
        public UInt32 GetTriggerEdge(UInt32 iPortNo)
        {
            if (m_pDiSnap == System.IntPtr.Zero)
            {
                return 0;
            }

            return CamNaviApi.CN_GetDiSnapTriggerEdge(m_pDiSnap, iPortNo);
        }
    }

    /// <summary>ห่อ handle ของรูป (image) ที่ได้จาก SDK และให้ API เข้าถึง buffer ภาพ</summary>
    public class EvtImgData : EventArgs
    {
        private IntPtr m_pImage;        // พอยน์เตอร์จาก SDK ที่ชี้ไปยังภาพ
        private UInt32 m_iImageSize;    // ขนาดภาพ (bytes)
        private Byte[] m_byImageBuffer; // บัฟเฟอร์ฝั่ง C# สำหรับคัดลอกข้อมูลภาพกลับ

        /// <summary>สร้างคลาส EvtImgData พร้อมแฮนเดิลรูป (อาจเป็น IntPtr.Zero หากยังไม่พร้อม)</summary>
        public EvtImgData(IntPtr pImage)
        {
            // With a zero handle the size stays 0, and GetImageBase returns null.
            m_pImage = pImage;
            if (m_pImage != System.IntPtr.Zero)
            {
                // อ่าน "ขนาดภาพ" ผ่าน SDK
                m_iImageSize = CamNaviApi.CN_GetImageSize(m_pImage);
            }
        }

        /// <summary>เปลี่ยน/กำหนดแฮนเดิลรูปใหม่ และอ่านขนาดภาพ</summary>
        public GC_ERROR Init(IntPtr pImage)
        {
            // แฮนเดิลไม่ถูกต้อง
            m_pImage = pImage;
            // The handle is stored before this check, so a failed Init also discards the previous
            // image.
            if (m_pImage == IntPtr.Zero)
            {
                return GC_ERROR.GC_ERR_INVALID_HANDLE;
            }

            // โหลดขนาดภาพ
            m_iImageSize = CamNaviApi.CN_GetImageSize(m_pImage);

            // The cached managed buffer is kept across Init; GetImageBase makes a new one when the
            // new image size no longer matches it.
            return GC_ERROR.GC_ERR_SUCCESS;
        }

        /// <summary>คืน "ขนาดภาพ" ที่อ่านไว้จาก SDK (เรียกซ้ำได้เร็ว)</summary>
        public UInt32 GetImageSize()
        {
            // This is the size cached at construction or Init, not a fresh query.
            return m_iImageSize;
        }

        /// <summary>
        /// คืน "buffer ภาพ" (byte[]) คัดลอกจากหน่วยความจำ SDK ให้เป็น managed array
        /// NOTE: ใช้ unsafe pointer เพื่อไม่ให้ GC ของ .NET ย้ายบัฟเฟอร์ระหว่างคัดลอก
        /// </summary>
        public unsafe Byte[] GetImageBase()
        {
            // อ็อบเจ็กต์ภาพยังไม่พร้อม
            if (m_pImage == System.IntPtr.Zero)
            {
                // The buffer is reused while the image size stays the same, so such calls return
                // the same array, overwritten in place.
                return null;
            }

            // สร้างอาร์เรย์ถ้ายังไม่มี: ต้องแปลง UInt32 → Int32
            if (m_byImageBuffer == null || m_byImageBuffer.Length != m_iImageSize)
            {
                Int32 iImageSize = 0;
                try
                {
                    // Convert.ToInt32 throws on values above Int32.MaxValue, for example
                    // 3000000000, instead of wrapping to a negative length.
                    iImageSize = Convert.ToInt32(m_iImageSize); // UInt32 → Int32 (อาจ overflow)
                }
                catch (OverflowException)
                {
                    // A size too large for a managed array gives null instead of an exception.
                    return null; // ขนาดใหญ่เกิน Int32 → สร้าง managed array ไม่ได้
                }
                // A size of 0 makes an empty array, and the later &m_byImageBuffer[0] throws
                // IndexOutOfRangeException.
                m_byImageBuffer = new Byte[iImageSize];
            }

            // ดึง pointer pixel buffer ของภาพ
            IntPtr pPixelBuf = CamNaviApi.CN_GetImageBase(m_pImage);

            // copy จาก pPixelBuf ไปยัง m_byImageBuffer (Byte[])
            if (pPixelBuf == System.IntPtr.Zero)
            {
                // The native side may have no pixel data even with a valid handle; null signals
                // that.
                return null;
            }

            // ใส่ fixed เพื่อตรึงบัฟเฟอร์ไว้: คัดลอกจาก unmanaged (SDK) ไป managed (byte[])
            fixed (Byte* pDst = &m_byImageBuffer[0])
            {
                // NOTE: คัดลอก buffer
                OsApi.CopyMemory(pDst, (void*)pPixelBuf, (Int32)m_iImageSize);
            }

            // The returned array is the shared cached buffer, not a copy, so callers that keep it
            // see later overwrites.
            return m_byImageBuffer;
        }

        /// <summary>ปล่อยทรัพยากรภาพกลับไปยัง SDK (ต้องเรียกหลังใช้เสร็จ เพื่อป้องกันการรั่ว)</summary>
        public GC_ERROR ReleaseImage()
        {
            // Without this check a zero handle would be passed to the native release.
            if (m_pImage == IntPtr.Zero)
            {
                return GC_ERROR.GC_ERR_INVALID_HANDLE;
            }

            // After release the handle is not cleared, so GetImageBase must not be called again on
            // this object.
            return CamNaviApi.CN_ReleaseImage(m_pImage);
        }

        /// <summary>พร็อพเพอร์ตี้: ขนาดภาพ (อ่านอย่างเดียว)</summary>
        public UInt32 ImageSize
        {
            get
            {
                return GetImageSize();
            }
        }

        /// <summary>พร็อพเพอร์ตี้: ข้อมูล Image Base (อ่านอย่างเดียว)</summary>
        public Byte[] ImageBase
        {
            get
            {
                // Each property read copies the whole frame again.
                return GetImageBase();
            }
        }
    }
    #endregion

    #region NodeBool
    /// <summary>ห่อคุณสมบัติประเภท Boolean (เช่น เปิด/ปิดสวิตช์ต่าง ๆ ของกล้อง)</summary>
    public class NodeBool
    {
        private IntPtr m_pNode; // พอยน์เตอร์ฝั่ง SDK ที่ชี้ไปยัง Node (Boolean Feature)

        /// <summary>สร้างตัวแทน Boolean Node ด้วยพอยน์เตอร์</summary>
        public NodeBool(IntPtr pNode)
        {
            m_pNode = pNode;
        }

        /// <summary>ตั้งค่าความจริง/เท็จให้ Feature และคืนรหัสผลลัพธ์</summary>
        public GC_ERROR SetValue(Boolean bValue)
        {
            GC_ERROR emStatus = GC_ERROR.GC_ERR_SUCCESS;
            // With a zero node the write is skipped but still reports success.
            if(m_pNode!=System.IntPtr.Zero)
            {
                emStatus = CamNaviApi.CN_SetBoolValue(m_pNode,bValue);
            }
            return emStatus;
        }

        /// <summary>อ่านค่าปัจจุบันของ Feature</summary>
        public Boolean GetValue()
        {
            Boolean bValue = false;
            if (m_pNode != System.IntPtr.Zero)
            {
                bValue = CamNaviApi.CN_GetBoolValue(m_pNode);
            }
            return bValue;
        }

        /// <summary>พร็อพเพอร์ตี้: อ่าน/เขียนค่า Boolean</summary>
        public Boolean Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                // The status is dropped; use SetValue to detect failures.
                SetValue(value);
            }
        }
    }
    #endregion

    #region    Node Command

    /// <summary>ห่อคุณสมบัติประเภท Command (เช่น Reset/Execute)</summary>
    public class NodeComd
    {
        private IntPtr m_pNode; // พอยน์เตอร์ฝั่ง SDK ที่ชี้ไปยัง Command Node

        /// <summary>สร้างตัวแทน Command Node ด้วยพอยน์เตอร์</summary>
        public NodeComd(IntPtr pNode)
        {
            m_pNode = pNode;
        }

        /// <summary>สั่งให้ Command ทำงาน (Execute) และคืนรหัสผลลัพธ์</summary>
        public GC_ERROR Execute()
        {
            GC_ERROR emStatus = GC_ERROR.GC_ERR_SUCCESS;

            if (m_pNode != System.IntPtr.Zero)
            {
                // Execute starts the command; IsDone polls completion separately, so callers loop
                // on CheckDone.
                emStatus = CamNaviApi.CN_SetComdExecute(m_pNode);
            }
            return emStatus;
        }

        /// <summary>ตรวจสอบว่า Command ทำเสร็จแล้วหรือยัง (ค่ากลับเป็น true/false)</summary>
        public Boolean CheckDone()
        {
            // A zero node reports not done, so a poll on an empty wrapper never finishes.
            Boolean bDone = false;

            if (m_pNode != System.IntPtr.Zero)
            {
                bDone = CamNaviApi.CN_GetComdIsDone(m_pNode);
            }

            return bDone;
        }

        /// <summary>พร็อพเพอร์ตี้: ตรวจสอบว่าคำสั่งเสร็จแล้วหรือยัง (อ่านอย่างเดียว)</summary>
        public bool IsDone
        {
            get
            {
                return CheckDone();
            }
        }
    }
    #endregion

    #region Node Enum
    /// <summary>ห่อคุณสมบัติประเภท Enum (ค่าเลือกจากลิสต์ เช่น Pixel Type, Trigger mode)</summary>
    public class NodeEnum
    {
        private IntPtr m_pNode; // พอยน์เตอร์ฝั่ง SDK ที่ชี้ไปยัง Enum Node

        /// <summary>สร้างตัวแทน Enum Node ด้วยพอยน์เตอร์</summary>
        public NodeEnum(IntPtr pNode)
        {
            m_pNode = pNode;
        }

        /// <summary>ตั้งค่า Enum แบบตัวเลข และคืนรหัสผลลัพธ์</summary>
        public GC_ERROR SetValue(Int64 iValue)
        {
            GC_ERROR emStatus = GC_ERROR.GC_ERR_SUCCESS;

            if (m_pNode != System.IntPtr.Zero)
            {
                // The value is the numeric entry value, not its display name.
                emStatus = CamNaviApi.CN_SetEnumValue(m_pNode, iValue);
            }

            return emStatus;
         }

        /// <summary>อ่านค่าปัจจุบันของ Enum</summary>
        public Int64 GetValue()
        {
            // 0 is returned for a zero node and may also be a valid entry.
            Int64 iValue = 0;
            if (m_pNode != System.IntPtr.Zero)
            {
                iValue = CamNaviApi.CN_GetEnumValue(m_pNode);
            }

            return iValue;
        }

        /// <summary>พร็อพเพอร์ตี้: อ่าน/เขียนค่า Enum (แบบ Int64)</summary>
        public Int64 Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                SetValue(value);
            }
        }
    }
    #endregion 

    #region Node Float
    /// <summary>ห่อคุณสมบัติประเภท Float (ค่าจริง เช่น exposure, gain, frame rate)</summary>
    public class NodeFloat
    {
        private IntPtr m_pNode; // พอยน์เตอร์ฝั่ง SDK ที่ชี้ไปยัง Float Node

        /// <summary>สร้างตัวแทน Float Node ด้วยพอยน์เตอร์</summary>
        public NodeFloat(IntPtr pNode)
        {
            m_pNode = pNode;
        }

        /// <summary>ตั้งค่า Float และคืนรหัสผลลัพธ์</summary>
        public GC_ERROR SetValue(Double dbValue)
        {
            GC_ERROR emStatus = GC_ERROR.GC_ERR_SUCCESS;
            if (m_pNode != System.IntPtr.Zero)
            {
                emStatus = CamNaviApi.CN_SetFloatValue(m_pNode, dbValue);
            }
            return emStatus;
        }

        /// <summary>อ่านค่าปัจจุบันของ Float</summary>
        public Double GetValue()
        {
            // Value, Max, Min and Inc all read 0 for a zero node, so a range of 0..0 can mean
            // there is no node.
            Double dbValue = 0;
            if (m_pNode != System.IntPtr.Zero)
            {
                dbValue = CamNaviApi.CN_GetFloatValue(m_pNode);
            }

            return dbValue;
        }

        /// <summary>อ่านค่าสูงสุดที่อนุญาตของ Float</summary>
        public Double GetMax()
        {
            Double dbValue = 0;
            if (m_pNode != System.IntPtr.Zero)
            {
                dbValue = CamNaviApi.CN_GetFloatMax(m_pNode);
            }
            return dbValue;
        }

        /// <summary>อ่านค่าต่ำสุดที่อนุญาตของ Float</summary>
        public Double GetMin()
        {
            Double dbValue = 0;
            if (m_pNode != System.IntPtr.Zero)
            {
                dbValue = CamNaviApi.CN_GetFloatMin(m_pNode);
            }
            return dbValue;
        }

        /// <summary>อ่านค่า Incremental ของ Float (สเตป)</summary>
        public Double GetInc()
        {
            Double dbValue = 0;
            if (m_pNode != System.IntPtr.Zero)
            {
                dbValue = CamNaviApi.CN_GetFloatInc(m_pNode);
            }
            return dbValue;
        }

        /// <summary>พร็อพเพอร์ตี้: อ่าน/เขียน Float</summary>
        public Double Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>พร็อพเพอร์ตี้: ค่าสูงสุด (อ่านอย่างเดียว)</summary>
        public Double Max
        {
            get
            {
                return GetMax();
            }
        }

        /// <summary>พร็อพเพอร์ตี้: ค่าต่ำสุด (อ่านอย่างเดียว)</summary>
        public Double Min
        {
            get
            {
                return GetMin();
            }
        }

        /// <summary>พร็อพเพอร์ตี้: ค่า Incremental (อ่านอย่างเดียว)</summary>
        public Double Inc
        {
            get
            {
                return GetInc();
            }
        }
    }
    #endregion 

    #region Node Int
    /// <summary>ห่อคุณสมบัติประเภท Integer (เช่น width, height, offset, stride)</summary>
    public class NodeInt
    {
        private IntPtr m_pNode; // พอยน์เตอร์ฝั่ง SDK ที่ชี้ไปยัง Integer Node

        /// <summary>สร้างตัวแทน Integer Node ด้วยพอยน์เตอร์</summary>
        public NodeInt(IntPtr pNode)
        {
            m_pNode = pNode;
        }

        /// <summary>ตั้งค่า Integer และคืนรหัสผลลัพธ์</summary>
        public GC_ERROR SetValue(Int64 iValue)
        {
            GC_ERROR emStatus = GC_ERROR.GC_ERR_SUCCESS;
            if (m_pNode != System.IntPtr.Zero)
            {
                emStatus = CamNaviApi.CN_SetIntValue(m_pNode, iValue);
            }

            return emStatus;
        }

        /// <summary>อ่านค่าปัจจุบันของ Integer</summary>
        public Int64 GetValue() 
        {
            // As with NodeFloat, 0 stands for both a missing node and a real zero value.
            Int64 iValue = 0;
            if (m_pNode != System.IntPtr.Zero)
            {
                iValue = CamNaviApi.CN_GetIntValue(m_pNode);
            }

            return iValue;
        }

        /// <summary>อ่านค่าสูงสุดที่อนุญาตของ Integer</summary>
        public Int64 GetMax() 
        {
            Int64 iValue = 0;
            if (m_pNode != System.IntPtr.Zero)
            {
                iValue = CamNaviApi.CN_GetIntMax(m_pNode);
            }
            return iValue;
        }

        /// <summary>อ่านค่าต่ำสุดที่อนุญาตของ Integer</summary>
        public Int64 GetMin() 
        {
            Int64 iValue = 0;
            if (m_pNode != System.IntPtr.Zero)
            {
                iValue = CamNaviApi.CN_GetIntMin(m_pNode);
            }
            return iValue;
        }

        /// <summary>อ่านค่า Incremental ของ Integer (สเตป)</summary>
        public Int64 GetInc() 
        {
            Int64 iValue = 0;
            if (m_pNode != System.IntPtr.Zero)
            {
                // The step size from Inc should be used to align values before SetValue, for
                // example width 1000 with Inc 16 becomes 992.
                iValue = CamNaviApi.CN_GetIntInc(m_pNode);
            }
            return iValue;
        }

        /// <summary>พร็อพเพอร์ตี้: อ่าน/เขียน Integer</summary>
        public Int64 Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>พร็อพเพอร์ตี้: ค่าสูงสุด (อ่านอย่างเดียว)</summary>
        public Int64 Max
        {
            get
            {
                return GetMax();
            }
        }

        /// <summary>พร็อพเพอร์ตี้: ค่าต่ำสุด (อ่านอย่างเดียว)</summary>
        public Int64 Min
        {
            get
            {
                return GetMin();
            }
        }

        /// <summary>พร็อพเพอร์ตี้: ค่า Incremental (อ่านอย่างเดียว)</summary>
        public Int64 Inc
        {
            get
            {
                return GetInc();
            }
        }
    }
    #endregion 

    #region internal iface
    /// <summary>
    /// Thin P/Invoke to the OS memory copy, used for moving frames from native memory into managed
    /// arrays.
    /// </summary>
    internal static class OsApi
    {
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        [System.Security.SuppressUnmanagedCodeSecurity]
        public static extern unsafe void CopyMemory(void* dst, void* src, Int32 length);

    }
    #endregion
}
