/*
 * Wraps one native camera handle taken from a camera manager and forwards calls through
 * CamNaviApi. The constructor resolves the handle from the device ID. Every other method first
 * checks that handle and returns null or GC_ERR_INVALID_HANDLE when it is zero, so a Camera built
 * for an unknown device does nothing rather than throwing. Sub-interfaces (camera configuration,
 * card configuration, digital input, counter) are fetched on demand and wrapped in new managed
 * objects. Four public events are backed by private delegate fields: the first handler added to an
 * empty field registers the matching native listener, and native callbacks then fan out to the
 * managed handlers.
 */
using System;
using System.Text;

namespace CamNaviCtrl
{
    /// <summary>
    /// 相机类。实现相机的相关操作。
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// 相机类的构造函数。
        /// </summary>
        public Camera(IntPtr pCameraManager, string strDeviceID)
        {
            // The device ID is copied into a StringBuilder because CN_GetCamera takes one;
            // CameraManager.ReleaseCamera uses the same pattern.
            StringBuilder strDevID = new StringBuilder();
            strDevID.Append(strDeviceID);

            m_pCamera = System.IntPtr.Zero;
            m_pCamera = CamNaviApi.CN_GetCamera(pCameraManager, strDevID);
            // On failure the constructor returns early and leaves m_cEvtImgData and the four
            // listener fields null. The zero-handle checks in the other methods keep them from
            // being used in that state.
            if (m_pCamera == System.IntPtr.Zero)
            {
                return;
            }

            // Only one EvtImgData is created, and GetImage reuses it, re-initialising it on each
            // call.
            m_cEvtImgData = new EvtImgData(System.IntPtr.Zero);

            // The listener delegates are built once and kept in fields, so the same instances stay
            // reachable as long as the Camera does, and those instances are the ones passed to
            // CN_RegEventListener.
            m_pConnectListener = new EventListener(OnConnectEvent);
            m_pDisconnectListener = new EventListener(OnDisconnectEvent);
            m_pDiIntListener = new EventListener(OnDiInterruptEvent);
            m_pImageReadyListener = new EventListener(OnImageReadyEvent);
        }

        /// <summary>
        /// 获取相机参数写入接口。如果失败，返回 NULL。
        /// </summary>
        public CameraConfigure GetCameraConfigure()
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return null;
            }

            IntPtr pConfigure = System.IntPtr.Zero;
            pConfigure = CamNaviApi.CN_GetCameraConfigure(m_pCamera);
            if (pConfigure == System.IntPtr.Zero)
            {
                return null;
            }

            // Each successful call builds a new wrapper that replaces the stored one. Node caching
            // inside CameraConfigure therefore belongs to each returned object, not to the Camera.
            m_cCamConfigure = new CameraConfigure(pConfigure);
            return m_cCamConfigure;
        }

        /// <summary>
        /// 获取采集卡参数配置接口。如果失败，返回 NULL。
        /// </summary>
        public CardConfigure GetCardConfigure()
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return null;
            }

            IntPtr pConfigure = System.IntPtr.Zero;
            pConfigure = CamNaviApi.CN_GetCardConfigure(m_pCamera);
            if (pConfigure == System.IntPtr.Zero)
            {
                return null;
            }

            // As with GetCameraConfigure, the field keeps only the most recently built wrapper.
            m_cCardConfigure = new CardConfigure(pConfigure);
            return m_cCardConfigure;
        }

        /// <summary>
        /// 获取指定端口的数字输入信号处理接口。如果失败，返回 NULL。
        /// </summary>
        public DigitalInput GetDigitalInput(uint iPortNo)
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return null;
            }

            IntPtr pDigitalInput = System.IntPtr.Zero;
            pDigitalInput = CamNaviApi.CN_GetDigitalInput(m_pCamera, iPortNo);
            if (pDigitalInput == System.IntPtr.Zero)
            {
                return null;
            }

            // Requesting a second port replaces the stored reference to the first port's wrapper;
            // objects already returned to callers are unaffected.
            m_cDigitalInput = new DigitalInput(pDigitalInput);
            return m_cDigitalInput;
        }

        /// <summary>
        /// 获取指定计数器的处理接口。如果失败，返回 NULL。
        /// </summary>
        public Counter GetCounter(uint iPortNo)
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return null;
            }

            IntPtr pCounter = System.IntPtr.Zero;
            pCounter = CamNaviApi.CN_GetCounter(m_pCamera, iPortNo);
            if (pCounter == System.IntPtr.Zero)
            {
                return null;
            }

            // Same rule as GetDigitalInput: one fresh Counter per call, and only the latest is
            // held in m_cCounter.
            m_cCounter = new Counter(pCounter);
            return m_cCounter;
        }

        /// <summary>
        /// 查询一帧图像，如果成功就马上返回。
        /// </summary>
        public EvtImgData GetImage(ulong iTimeout)
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return null;
            }

            IntPtr pEvtData = System.IntPtr.Zero;
            // iTimeout is passed through unchanged. A zero pointer from the native call is
            // reported only as null, so the caller gets no error code to tell the causes apart.
            pEvtData = CamNaviApi.CN_GetImage(m_pCamera, iTimeout);
            if (pEvtData == System.IntPtr.Zero)
            {
                return null;
            }

            // Init re-initialises the shared m_cEvtImgData, so every call returns the same object,
            // and a reference kept from an earlier call is the object now bound to the new data. A
            // failed Init yields null.
            if (m_cEvtImgData.Init(pEvtData) != GC_ERROR.GC_ERR_SUCCESS)
            {
                return null;
            }

            return m_cEvtImgData;
        }

        /// <summary>
        /// 开始采集指定帧数。参数iFrameCount表示采集帧数，0为连续采集，非0-为指定的采集帧数。
        /// </summary>
        public GC_ERROR StartAcq(ulong iFrameCount)
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return GC_ERROR.GC_ERR_INVALID_HANDLE;
            }

            GC_ERROR ret = GC_ERROR.GC_ERR_SUCCESS;
            // A failure code is returned as is, and success maps to GC_ERR_SUCCESS, so the caller
            // sees the native status unchanged.
            ret = CamNaviApi.CN_StartAcq(m_pCamera, iFrameCount);
            if (ret != GC_ERROR.GC_ERR_SUCCESS)
            {
                return ret;
            }

            return GC_ERROR.GC_ERR_SUCCESS;
        }

        /// <summary>
        /// 停止采集。
        /// </summary>
        public GC_ERROR StopAcq()
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return GC_ERROR.GC_ERR_INVALID_HANDLE;
            }

            return CamNaviApi.CN_StopAcq(m_pCamera);
        }

        /// <summary>
        /// 申请指定大小的图像收集内存缓冲区。如果内存申请失败，缓冲区个数会动态减少，直到可申请的内存为止。
        /// </summary>
        public GC_ERROR SetBuffer(uint iCount, uint iSize)
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return GC_ERROR.GC_ERR_INVALID_HANDLE;
            }

            // iCount and iSize are forwarded unchanged; this method does no range check on them.
            return CamNaviApi.CN_SetBuffer(m_pCamera, iCount, iSize);
        }

        /// <summary>
        /// 读扩展通用数据。
        /// </summary>
        public GC_ERROR ReadFrameGrabber(Int32 iInfoCmd, ref Int32 piType, ref Byte[] pBuffer, ref Int32 iSize)
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return GC_ERROR.GC_ERR_INVALID_HANDLE;
            }

            // The type, buffer and size are passed by reference straight to the native call; this
            // method adds only the handle check.
            return CamNaviApi.CN_ReadFrameGrabber(m_pCamera, iInfoCmd, ref piType, ref pBuffer, ref iSize);
        }

        /// <summary>
        /// 写扩展通用数据。
        /// </summary>
        public GC_ERROR WriteFrameGrabber(Int32 iInfoCmd, ref Int32 piType, ref Byte[] pBuffer, ref Int32 iSize)
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return GC_ERROR.GC_ERR_INVALID_HANDLE;
            }
            
            // Mirror of ReadFrameGrabber with the same by-reference parameters, sent to the write
            // call instead.
            return CamNaviApi.CN_WriteFrameGrabber(m_pCamera, iInfoCmd, ref piType, ref pBuffer, ref iSize);
        }

        /// <summary>
        /// All four Add overloads share one pattern: ignore a zero camera handle or a null handler,
        /// append the handler, and call CN_RegEventListener only if the field was null beforehand.
        /// Later subscribers just join the multicast delegate. The registration's return code is
        /// not checked.
        /// </summary>
        private void AddEventHandle(ref EventHandler<EvtDiSnapData> stHandleList, EventHandler<EvtDiSnapData> pHandle)
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return;
            }

            if (pHandle == null)
            {
                return;
            }

            // The emptiness test has to come before += because the field is no longer null
            // afterwards.
            bool isFirstHandle = false;
            if (stHandleList == null)
            {
                isFirstHandle = true;
            }
            stHandleList += pHandle;

            if (isFirstHandle)
            {
                // The user parameter is IntPtr.Zero because the callback reaches this instance
                // through the bound delegate; OnDiInterruptEvent ignores pUsrParam.
                CamNaviApi.CN_RegEventListener(m_pCamera, (uint)EVENT_TYPE.EVENT_DIO_DI_INTERRUPT, m_pDiIntListener, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Removal only edits the managed delegate and makes no native call. Once the list is
        /// empty, the native callback still arrives and the On* method finds null and does nothing.
        /// If a handler is then added again, the null test treats it as the first, and registration
        /// is requested again.
        /// </summary>
        private void RemoveEventHandle(ref EventHandler<EvtDiSnapData> stHandleList, EventHandler<EvtDiSnapData> pHandle)
        {
            if (stHandleList != null)
            {
                stHandleList -= pHandle;
            }
        }

        private void AddEventHandle(ref EventHandler<EvtConnectData> stHandleList, EventHandler<EvtConnectData> pHandle)
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return;
            }

            if (pHandle == null)
            {
                return;
            }

            bool isFirstHandle = false;
            if (stHandleList == null)
            {
                isFirstHandle = true;
            }
            stHandleList += pHandle;

            if (isFirstHandle)
            {
                // Connect registration uses m_pConnectListener, which routes to OnConnectEvent.
                CamNaviApi.CN_RegEventListener(m_pCamera, (uint)EVENT_TYPE.EVENT_CAM_CAMERA_CONNECTED, m_pConnectListener, IntPtr.Zero);
            }
        }

        private void RemoveEventHandle(ref EventHandler<EvtConnectData> stHandleList, EventHandler<EvtConnectData> pHandle)
        {
            if (stHandleList != null)
            {
                stHandleList -= pHandle;
            }
        }

        private void AddEventHandle(ref EventHandler<EvtDisconnectData> stHandleList, EventHandler<EvtDisconnectData> pHandle)
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return;
            }

            if (pHandle == null)
            {
                return;
            }

            bool isFirstHandle = false;
            if (stHandleList == null)
            {
                isFirstHandle = true;
            }
            stHandleList += pHandle;

            if (isFirstHandle)
            {
                // Disconnect registration uses m_pDisconnectListener, which routes to
                // OnDisconnectEvent.
                CamNaviApi.CN_RegEventListener(m_pCamera, (uint)EVENT_TYPE.EVENT_CAM_CAMERA_DISCONNECTED, m_pDisconnectListener, IntPtr.Zero);
            }
        }

        private void RemoveEventHandle(ref EventHandler<EvtDisconnectData> stHandleList, EventHandler<EvtDisconnectData> pHandle)
        {
            if (stHandleList != null)
            {
                stHandleList -= pHandle;
            }
        }

        private void AddEventHandle(ref EventHandler<EvtImgData> stHandleList, EventHandler<EvtImgData> pHandle)
        {
            if (m_pCamera == System.IntPtr.Zero)
            {
                return;
            }

            if (pHandle == null)
            {
                return;
            }

            bool isFirstHandle = false;
            if (stHandleList == null)
            {
                isFirstHandle = true;
            }
            stHandleList += pHandle;

            if (isFirstHandle)
            {
                // Image-ready registration uses m_pImageReadyListener, which routes to
                // OnImageReadyEvent.
                CamNaviApi.CN_RegEventListener(m_pCamera, (uint)EVENT_TYPE.EVENT_CAM_IMAGE_READY, m_pImageReadyListener, IntPtr.Zero);
            }
        }

        private void RemoveEventHandle(ref EventHandler<EvtImgData> stHandleList, EventHandler<EvtImgData> pHandle)
        {
            if (stHandleList != null)
            {
                stHandleList -= pHandle;
            }
        }

        // 连接事件响应函数。
        private void OnConnectEvent(IntPtr pEvtData, IntPtr pUsrParam)
        {
            // The field is copied to a local before the null test, so a handler removed between
            // the test and the call cannot leave the invocation with null.
            EventHandler<EvtConnectData> ehConnect = m_ehConnect;
            if (ehConnect != null)
            {
                // pEvtData is not passed on, so connect events carry no native payload to
                // subscribers.
                ehConnect(this, new EvtConnectData());
            }
        }

        private void OnDisconnectEvent(IntPtr pEvtData, IntPtr pUsrParam)
        {
            EventHandler<EvtDisconnectData> ehDisconnect = m_ehDisconnect;
            if (ehDisconnect != null)
            {
                ehDisconnect(this, new EvtDisconnectData());
            }
        }

        // 数字中断事件响应函数。
        private void OnDiInterruptEvent(IntPtr pEvtData, IntPtr pUsrParam)
        {
            EventHandler<EvtDiSnapData> ehDiInterrupt = m_ehDiInterrupt;
            if (ehDiInterrupt != null)
            {
                // Unlike connect and disconnect, the native event pointer is wrapped and handed to
                // subscribers.
                ehDiInterrupt(this, new EvtDiSnapData(pEvtData));
            }
        }

        // 图像可用事件响应函数。
        private void OnImageReadyEvent(IntPtr pEvtData, IntPtr pUsrParam)
        {
            EventHandler<EvtImgData> ehImageReady = m_ehImageReady;
            if (ehImageReady != null)
            {
                // Each callback creates a new EvtImgData over pEvtData, separate from the shared
                // instance that GetImage reuses.
                ehImageReady(this, new EvtImgData(pEvtData));
            }
        }

        /// <summary>
        /// 相机连接事件。
        /// </summary>
        public event EventHandler<EvtConnectData> EvtConnect
        {
            // Custom add and remove accessors send subscription through AddEventHandle, so the
            // native listener is registered only when someone first subscribes.
            add
            {
                AddEventHandle(ref m_ehConnect, value);
            }
            remove
            {
                RemoveEventHandle(ref m_ehConnect, value);
            }
        }

        /// <summary>
        /// 相机断开事件。
        /// </summary>
        public event EventHandler<EvtDisconnectData> EvtDisconnect
        {
            add
            {
                AddEventHandle(ref m_ehDisconnect, value);
            }
            remove
            {
                RemoveEventHandle(ref m_ehDisconnect, value);
            }
        }

        /// <summary>
        /// 数字输入状态变化中断事件。
        /// </summary>
        public event EventHandler<EvtDiSnapData> EvtDiInterrupt
        {
            add
            {
                AddEventHandle(ref m_ehDiInterrupt, value);
            }
            remove
            {
                RemoveEventHandle(ref m_ehDiInterrupt, value);
            }
        }

        /// <summary>
        /// 图像可用事件。
        /// </summary>
        public event EventHandler<EvtImgData> EvtImageReady
        {
            add
            {
                AddEventHandle(ref m_ehImageReady, value);
            }
            remove
            {
                RemoveEventHandle(ref m_ehImageReady, value);
            }
        }

        /// <summary>
        /// This stays zero when the device lookup in the constructor fails, and every public method
        /// checks it before doing anything.
        /// </summary>
        private IntPtr m_pCamera = new IntPtr();

        /// <summary>
        /// These hold only the wrappers most recently returned by the Get methods.
        /// </summary>
        private CardConfigure m_cCardConfigure;
        private CameraConfigure m_cCamConfigure;
        private Counter m_cCounter;
        private DigitalInput m_cDigitalInput;
        private EvtImgData m_cEvtImgData;

        /// <summary>
        /// Field-like events used as delegate storage. Being fields inside the class, they can be
        /// passed by ref into the Add and Remove helpers.
        /// </summary>
        private event EventHandler<EvtDiSnapData> m_ehDiInterrupt;
        private event EventHandler<EvtConnectData> m_ehConnect;
        private event EventHandler<EvtDisconnectData> m_ehDisconnect;
        private event EventHandler<EvtImgData> m_ehImageReady;

        /// <summary>
        /// These are created once in the constructor and reused for every native registration.
        /// </summary>
        private EventListener m_pDiIntListener;
        private EventListener m_pConnectListener;
        private EventListener m_pDisconnectListener;
        private EventListener m_pImageReadyListener;
    }
}  
