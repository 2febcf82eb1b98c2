using System;
using System.Runtime.InteropServices;

namespace CamNaviCtrl
{
#region Cam Event Listener

    /// <summary>ID ของเหตุการณ์ (Event type) ที่กล้อง/ระบบเรียกขึ้นมาให้ตัว listener รับรู้</summary>
    public enum EVENT_TYPE
    {
        /// <summary>กล้องถูกต่อ (connected) พร้อมใช้งาน</summary>
        EVENT_CAM_CAMERA_CONNECTED = 2001,

        /// <summary>กล้องถูกถอด/สูญเสียการเชื่อมต่อ</summary>
        EVENT_CAM_CAMERA_DISCONNECTED = 2002,

        /// <summary>มีภาพพร้อมรับไปประมวลผล/แสดงผล</summary>
        EVENT_CAM_IMAGE_READY = 2003,

        /// <summary>เหตุขัดจังหวะของ DI (digital input interrupt)</summary>
        EVENT_DIO_DI_INTERRUPT = 3001
    }

    /// <summary>
    /// Delegate ตัว "ลิสเนอร์" สำหรับรับอีเวนต์จากฝั่ง native
    /// - ใช้ CallingConvention.StdCall
    /// - pEvtData: พอยน์เตอร์ข้อมูลอีเวนต์ (แล้วแต่ชนิด evtType)
    /// - pUsrParam: พอยน์เตอร์ผู้ใช้ที่ตอนลงทะเบียน listener ส่งเข้าไป
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EventListener(IntPtr pEvtData, IntPtr pUsrParam);
#endregion

#region Error Code
    /// <summary>ชนิดข้อมูลของความสามารถ (Feature) ในฝั่ง SDK ของกล้อง</summary>
    public enum EFeatureType
    {
        /// <summary>จำนวนเต็ม (Integer)</summary>
        featureIInteger        =     0,

        /// <summary>บูลีน (Boolean)</summary>
        featureIBoolean        =     1,     

        /// <summary>คำสั่ง (Command) เช่น สั่ง Execute</summary>
        featureICommand        =     2,        

        /// <summary>ทศนิยม (Float/Double)</summary>
        featureIFloat          =     3,      

        /// <summary>ข้อความ (String)</summary>
        featureIString         =     4,        

        /// <summary>เรจิสเตอร์ (Register)</summary>
        featureIRegister       =     5,         

        /// <summary>หมวดหมู่ (Category) ใช้รวมกลุ่ม Feature</summary>
        featureICategory       =     6,         

        /// <summary>ค่าแจกแจง (Enumeration) เช่น รายการตัวเลือก</summary>
        featureIEnumeration    =     7,         

        /// <summary>ยังไม่รู้/ไม่ระบุ</summary>
        featureIUnknow         =     8,
    }

    /// <summary>รหัสผลลัพธ์ (error code) ของฟังก์ชันฝั่ง SDK</summary>
    public enum GC_ERROR
    {
        /// <summary>ทำสำเร็จ</summary>
        GC_ERR_SUCCESS = 0,

        /// <summary>ข้อผิดพลาดทั่วไป</summary>
        GC_ERR_ERROR = -1001,

        /// <summary>ยังไม่ได้เริ่มต้น (ต้อง Initialize ก่อน)</summary>
        GC_ERR_NOT_INITIALIZED = -1002,

        /// <summary>ยังไม่รองรับ</summary>
        GC_ERR_NOT_IMPLEMENTED = -1003,

        /// <summary>อุปกรณ์/ทรัพยากรถูกใช้งานอยู่</summary>
        GC_ERR_RESOURCE_IN_USE = -1004,

        /// <summary>ถูกปฏิเสธการเข้าถึง</summary>
        GC_ERR_ACCESS_DENIED = -1005,

        /// <summary>แฮนเดิลไม่ถูกต้อง</summary>
        GC_ERR_INVALID_HANDLE = -1006,

        /// <summary>ID ไม่ถูกต้อง</summary>
        GC_ERR_INVALID_ID = -1007,

        /// <summary>ไม่มีข้อมูลส่งกลับ</summary>
        GC_ERR_NO_DATA = -1008,

        /// <summary>พารามิเตอร์ไม่ถูกต้อง</summary>
        GC_ERR_INVALID_PARAMETER = -1009,

        /// <summary>เกิดข้อผิดพลาด I/O</summary>
        GC_ERR_IO = -1010,

        /// <summary>หมดเวลา (timeout)</summary>
        GC_ERR_TIMEOUT = -1011,

        /// <summary>ยุติการทำงาน/ยกเลิก</summary>
        GC_ERR_ABORT = -1012,

        /// <summary>บัฟเฟอร์ไม่ถูกต้อง</summary>
        GC_ERR_INVALID_BUFFER = -1013,

        /// <summary>ทรัพยากร/คุณสมบัติไม่พร้อมใช้งาน</summary>
        GC_ERR_NOT_AVAILABLE = -1014,

        /// <summary>ที่อยู่หน่วยความจำไม่ถูกต้อง</summary>
        GC_ERR_INVALID_ADDRESS = -1015,

        /// <summary>บัฟเฟอร์เล็กเกินไป</summary>
        GC_ERR_BUFFER_TOO_SMALL = -1016,

        /// <summary>ดัชนีไม่ถูกต้อง</summary>
        GC_ERR_INVALID_INDEX = -1017,

        /// <summary>แยกข้อมูลเสริม (chunk) ไม่สำเร็จ</summary>
        GC_ERR_PARSING_CHUNK_DATA = -1018,

        /// <summary>ค่าไม่ถูกต้อง</summary>
        GC_ERR_INVALID_VALUE = -1019,

        /// <summary>ทรัพยากรหมด</summary>
        GC_ERR_RESOURCE_EXHAUSTED = -1020,

        /// <summary>หน่วยความจำไม่พอ</summary>
        GC_ERR_OUT_OF_MEMORY = -1021,

        /// <summary>รหัส error แบบกำหนดเอง</summary>
        GC_ERR_CUSTOM_ID = -10000
    }
#endregion 

#region Device Info Cmd
    /// <summary>ชนิดข้อมูลของฟิลด์ใน Info</summary>
    public enum INFO_DATATYPE_LIST
    {
        /// <summary>ข้อความ</summary>
        INFO_DATATYPE_STRING = 1
    }

    /// <summary>คำสั่งดึงข้อมูลอุปกรณ์ (device info) ฝั่ง SDK</summary>
    public enum DEVICE_INFO_CMD_LIST
    {
        /// <summary>หน่วยความจำระบบ (system memory)</summary>
        DEVICE_INFO_SYSTEM_MEMORY = 1005,

        /// <summary>หน่วยความจำผู้ใช้ (user memory)</summary>
        DEVICE_INFO_USER_MEMORY = 1006
    }
#endregion

#region Define
    /// <summary>ค่าคงที่ของไลบรารี</summary>
    public static class CamNaviConst
    {
        /// <summary>
        /// ค่าพิเศษสำหรับ Acquisition Count = “ตลอดเวลา (continuous)”
        /// (UInt32.MaxValue)
        /// </summary>
        public const UInt32 CONTINUOUS_ACQUISITION    = UInt32.MaxValue;
    }
#endregion
}
