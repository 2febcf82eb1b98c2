/*
 * Creates one native camera manager when constructed and uses it to count cameras, read device IDs
 * by index, and get or release cameras by device ID.
 */
using System;
using System.Text;

namespace CamNaviCtrl
{
    /// <summary>
    /// 管理相机列表。
    /// </summary>
    public class CameraManager
    {
        /// <summary>
        /// 管理相机列表的构造函数。
        /// </summary>
        public CameraManager()
        {
            // The creation result is not checked, and later calls pass on whatever handle was
            // returned.
            m_pCamManager = System.IntPtr.Zero;
            m_pCamManager = CamNaviApi.CN_CreateCamManager();
        }

        /// <summary>
        /// 获取安装 ID 对应的相机对象。
        /// </summary>
        public Camera GetCamera(string strDeviceID)
        {
            // A Camera is always returned. If the ID is not found, its handle is zero and its
            // methods return null or GC_ERR_INVALID_HANDLE.
            Camera cCamera = new Camera(m_pCamManager, strDeviceID);
            return cCamera;
        }

        /// <summary>
        /// 获取连接的相机数量。
        /// </summary>
        public UInt32 GetNumCameras()
        {
            return CamNaviApi.CN_GetNumCameras(m_pCamManager);
        }

        /// <summary>
        /// 获取指定相机的安装 ID。
        /// </summary>
        public string GetCameraID(UInt32 iIndex)
        {
            // The ID is read into a 1024-character buffer. The native status and the size written
            // to piSize are not used, so the result is whatever the buffer holds after the call.
            StringBuilder pBuffer = new StringBuilder(1024);
            UInt32 piSize = 1024;
            CamNaviApi.CN_GetCameraID(m_pCamManager, iIndex, pBuffer, out piSize);

            return pBuffer.ToString();
        }

        /// <summary>
        /// 释放相机对象接口。
        /// </summary>
        public GC_ERROR ReleaseCamera(string strDeviceID)
        {
            // Release goes by device ID through the manager handle rather than through a Camera
            // object.
            StringBuilder strDevID = new StringBuilder();
            strDevID.Append(strDeviceID);
            return CamNaviApi.CN_ReleaseCamera(m_pCamManager, strDevID);
        }

        private IntPtr m_pCamManager = new IntPtr();
    }
}
