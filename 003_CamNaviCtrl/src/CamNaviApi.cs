/*
 * Declares the native entry points of CamNavi.dll for managed callers and wraps the two
 * frame-grabber calls that move raw byte blocks. Most imports pass opaque IntPtr handles in and
 * out: manager, camera, configuration and node values are never read on the managed side, and
 * nothing here frees them. The separate CN_Release* entry points exist for that. Feature access
 * takes a node IntPtr plus a typed getter or setter. Strings travel through StringBuilder buffers
 * in ANSI form, and errors come back as GC_ERROR values rather than exceptions. The two wrappers
 * at the end copy managed byte arrays through temporary unmanaged memory around private imports of
 * the same names.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;




namespace CamNaviCtrl
{
    /// <summary>
    /// Static holder for the imports and wrappers; it keeps no state between calls, so thread
    /// safety and handle lifetime rest entirely with callers and the native library.
    /// </summary>
    public static class CamNaviApi
    {
        #region Import functions from dll for camnavi.dll

#region Camera Manager

        /// <summary>
        /// SuppressUnmanagedCodeSecurity on every import skips the code-access-security stack walk
        /// that the runtime would otherwise perform on each native call. The returned IntPtr is
        /// kept by the caller as an opaque value.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_CreateCamManager( );

        /// <summary>
        /// With CharSet.Ansi, each StringBuilder argument is marshaled as a native char buffer
        /// sized from its Capacity, and any text the native side writes is converted back. A
        /// StringBuilder that is too small limits what can be returned.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCamera(IntPtr pManager, StringBuilder szCameraID);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint CN_GetNumCameras(IntPtr pManager);

        /// <summary>
        /// iSize is an out parameter, so no input value is passed to native code. The uint the
        /// native side writes is returned to the caller alongside the text placed in szCameraID.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_GetCameraID(IntPtr pManager,uint iCameraIndex,StringBuilder szCameraID,out uint iSize);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_ReleaseCamera(IntPtr pManager,StringBuilder szCameraID);

#endregion

#region Camera

        /// <summary>
        /// iFrames is a 64-bit unsigned value on the managed side. The result is a GC_ERROR, which
        /// is marshaled as its underlying integer, and this holds for every import returning
        /// GC_ERROR.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_StartAcq(IntPtr pCamera,ulong iFrames);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_StopAcq(IntPtr pCamera);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_SetBuffer(IntPtr pCamera, uint iCount, uint iSize);

        /// <summary>
        /// The EventListener delegate is marshaled as a native function pointer. The caller must
        /// keep a reference to the delegate for as long as native code may invoke it, because the
        /// garbage collector does not see the native copy and can collect the delegate.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_RegEventListener(IntPtr pCamera, uint iEventType, EventListener pListener, IntPtr pUserParam);

       /// <summary>
       /// Kept private so callers reach this entry point only through the byte-array overload
       /// below. iSize is an IntPtr, so its width follows the process: 4 bytes in a 32-bit process
       /// and 8 in a 64-bit one.
       /// </summary>
       [DllImport("CamNavi.dll", EntryPoint="CN_ReadFrameGrabber", CharSet = CharSet.Ansi)]
       [SuppressUnmanagedCodeSecurity]
        private static extern GC_ERROR CN_ReadFrameGrabber(IntPtr pCamera,int iInfoCmd, ref int piType, [Out]  System.IntPtr pBuffer, ref IntPtr iSize);

        /// <summary>
        /// The private write import takes the same parameter shapes as the read import. Overload
        /// resolution picks it over the public wrapper because pBuffer and iSize are IntPtr here.
        /// </summary>
        [DllImport("CamNavi.dll", EntryPoint = "CN_WriteFrameGrabber", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern GC_ERROR CN_WriteFrameGrabber(IntPtr pCamera, int iInfoCmd, ref int piType, [In] System.IntPtr pBuffer, ref IntPtr iSize);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCardConfigure(IntPtr pCamera);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCardCategoryNode(IntPtr pConfigure, StringBuilder szNodeID);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCardBoolNode(IntPtr pConfigure, StringBuilder szNodeID);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCardEnumNode(IntPtr pConfigure, StringBuilder szNodeID);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCardIntNode(IntPtr pConfigure, StringBuilder szNodeID);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCardFloatNode(IntPtr pConfigure, StringBuilder szNodeID);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCardComdNode(IntPtr pConfigure, StringBuilder szNodeID);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCardStringNode(IntPtr pConfigure, StringBuilder szNodeID);

        /// <summary>
        /// Only a single uint is received on the managed side, so each call returns one 32-bit
        /// value together with a 64-bit size.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_ReadRegData(IntPtr pConfigure, ulong iAddress, out uint pBuffer, out ulong iSize);

        /// <summary>
        /// The write call uses ref parameters, so the caller's pBuffer and iSize values reach native
        /// code.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_WriteRegData(IntPtr pConfigure, ulong iAddress, ref uint pBuffer, ref ulong iSize);

        /// <summary>
        /// A camera-side configuration handle is obtained here, separate from the card-side one
        /// returned by CN_GetCardConfigure. Each getter below takes the IntPtr returned here.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraConfigure(IntPtr pCamera);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraWidth(IntPtr pConfigure);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraHeight(IntPtr pConfigure);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraPayloadSize(IntPtr pConfigure);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraSCPPacketSize(IntPtr pConfigure);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraTLParamsLocked(IntPtr pConfigure);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraPixelFormat(IntPtr pConfigure);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraAcquisitionMode(IntPtr pConfigure);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraAcquisitionStart(IntPtr pConfigure);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraAcquisitionStop(IntPtr pConfigure);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraCategoryNode(IntPtr pConfigure, StringBuilder szNodeID);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraBoolNode(IntPtr pConfigure, StringBuilder szNodeID);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraEnumNode(IntPtr pConfigure, StringBuilder szNodeID);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraIntNode(IntPtr pConfigure, StringBuilder szNodeID);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraFloatNode(IntPtr pConfigure, StringBuilder szNodeID);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraComdNode(IntPtr pConfigure, StringBuilder szNodeID);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCameraStringNode(IntPtr pConfigure, StringBuilder szNodeID);

        /// <summary>
        /// iPortNo selects an input by number. The returned IntPtr is passed to the CN_GetDi*
        /// getters, which each return another IntPtr for a specific setting.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetDigitalInput(IntPtr pCamera, uint iPortNo);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetDiInterrupt(IntPtr pDigitalInput);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetDiInvert(IntPtr pDigitalInput);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetDiIntTriggerEdge(IntPtr pDigitalInput);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetDiToeTriggerEdge(IntPtr pDigitalInput);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetDiDebouncer(IntPtr pDigitalInput);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetDiInputValue(IntPtr pDigitalInput);

        /// <summary>
        /// The counter handle follows the same pattern as the digital input: one IntPtr per port,
        /// then one IntPtr per setting from the CN_GetCnt* calls.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCounter(IntPtr pCamera,uint iPortNo);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCntMode(IntPtr pCounter);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCntInvert(IntPtr pCounter);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCntTriggerEdge(IntPtr pCounter);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCntDelay(IntPtr pCounter);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCntPulseWidth(IntPtr pCounter);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetCntOutputValue(IntPtr pCounter);

        /// <summary>
        /// iTimeout is passed as a 64-bit unsigned value. The returned IntPtr goes to
        /// CN_GetImageSize and CN_GetImageBase, and finally to CN_ReleaseImage.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetImage(IntPtr pCamera,ulong iTimeout);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint CN_GetImageSize(IntPtr pImage);

        /// <summary>
        /// The base is an unmanaged address. Reading it from managed code needs Marshal.Copy or
        /// similar, limited to the byte count returned by CN_GetImageSize.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr CN_GetImageBase(IntPtr pImage);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_ReleaseImage(IntPtr pImage);

        /// <summary>
        /// Unlike CN_GetDISnapState further down, this import takes a port number. Native export
        /// lookup is case-sensitive, so the two bind to different exported functions.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint CN_GetDiSnapState(IntPtr pDio, uint iPortNo);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint CN_GetDiSnapTriggerEdge(IntPtr pDio, uint iPortNo);

#endregion

#region Features components

        /// <summary>
        /// A count together with an index in the range 0 to count minus 1 lets callers walk the
        /// features under a category node through CN_GetFeatureName and CN_GetFeatureType.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint CN_GetNumFeatures(IntPtr pNode);

        /// <summary>
        /// BufSize is sent to native code as given. It should not exceed the StringBuilder's
        /// capacity, because the marshaled buffer is sized from that capacity.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_GetFeatureName(IntPtr pNode, uint index, StringBuilder szFeatureName, uint BufSize);

        /// <summary>
        /// The native return value is marshaled directly as the EFeatureType enum's underlying
        /// integer, with no range check. A value not defined in the enum still arrives as that
        /// number.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern EFeatureType CN_GetFeatureType(IntPtr pNode,uint index);

        /// <summary>
        /// bool is marshaled by default as a 4-byte Win32 BOOL, so true becomes nonzero and false
        /// becomes 0.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_SetBoolValue(IntPtr pNode, bool bValue);

        /// <summary>
        /// A bool return value is also read as a 4-byte BOOL, and any nonzero value becomes true.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool CN_GetBoolValue(IntPtr pNode);

        /// <summary>
        /// Enum features are set and read as Int64 numeric values rather than by name.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_SetEnumValue(IntPtr pNode, Int64 iValue);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern Int64 CN_GetEnumValue(IntPtr pNode);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_SetIntValue(IntPtr pNode, Int64 iValue);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern Int64 CN_GetIntValue(IntPtr pNode);

        /// <summary>
        /// The max, min and increment getters return Int64 directly, with no error code. Callers
        /// cannot tell a failure from a genuine value through this signature.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern Int64 CN_GetIntMax(IntPtr pNode);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern Int64 CN_GetIntMin(IntPtr pNode);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern Int64 CN_GetIntInc(IntPtr pNode);

        /// <summary>
        /// Float features use double on both the set and get paths. The max, min and increment
        /// getters return bare doubles in the same way as the integer ones.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_SetFloatValue(IntPtr pNode, double dbValue);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern double CN_GetFloatValue(IntPtr pNode);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern double CN_GetFloatMax(IntPtr pNode);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern double CN_GetFloatMin(IntPtr pNode);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern double CN_GetFloatInc(IntPtr pNode);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_SetComdExecute(IntPtr pNode);

        /// <summary>
        /// iSize is passed by value here, so it is only input. In CN_GetStringValue below it is
        /// passed by ref, so native code can write back a length.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_SetStringValue(IntPtr pNode, StringBuilder pBuffer, ulong iSize);

        /// <summary>
        /// The ref ulong lets the caller pass the buffer size in and read the value the native side
        /// leaves there. The text is returned in the StringBuilder.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern GC_ERROR CN_GetStringValue(IntPtr pNode,StringBuilder pBuffer,ref ulong iSize);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern Int64 CN_GetStringMaxLength(IntPtr pNode);

        /// <summary>
        /// Returns a 4-byte BOOL marshaled to bool, which callers can poll after CN_SetComdExecute.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool CN_GetComdIsDone(IntPtr pNode);

        /// <summary>
        /// This import takes no port number, unlike CN_GetDiSnapState, and binds to a separately
        /// exported function whose name differs only in case.
        /// </summary>
        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint CN_GetDISnapState(IntPtr pDio);

        [DllImport("CamNavi.dll", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint CN_GetDISnapTriggerEdge(IntPtr pDio);

#endregion


#endregion

        #region Wrap functions

        #region functions from dll for camnavi.dll

        /// <summary>
        /// Public byte-array overload of the private import. The caller's iSize, not
        /// pBuffer.Length, is sent as the requested size. If pBuffer is null, the call throws at
        /// pBuffer.Length before any native call.
        /// </summary>
        public static GC_ERROR CN_ReadFrameGrabber(IntPtr pCamera, int iInfoCmd, ref int piType, ref Byte[] pBuffer, ref int iSize)
        {
            // The size is widened to pointer width so it matches the private import's ref IntPtr
            // parameter.
            IntPtr size = new System.IntPtr(iSize);
            // The temporary native block is exactly pBuffer.Length bytes, so native code writes
            // into a region of the same size as the managed array.
            IntPtr rBuffer = Marshal.AllocHGlobal(pBuffer.Length);
            // The arguments here are IntPtr, so this call binds to the private extern and not back
            // to this wrapper.
            GC_ERROR result = CN_ReadFrameGrabber(pCamera, iInfoCmd, ref piType, rBuffer, ref size);
            // On failure the block is freed and the error is returned at once. In that case iSize
            // and pBuffer are left exactly as the caller passed them.
            if (result != GC_ERROR.GC_ERR_SUCCESS)
            {
                Marshal.FreeHGlobal(rBuffer);
                return result;
            }
            // The size written back by native code becomes the caller's iSize. On a 64-bit
            // process, the explicit conversion throws OverflowException if the value does not fit
            // in an int.
            iSize = (int)size;
            try
            {
                // A size of zero or less copies nothing. For example, with a 256-byte pBuffer,
                // iSize 256 and a returned size of 12, only pBuffer[0..11] is overwritten and the
                // rest stays unchanged. A returned size larger than pBuffer.Length makes
                // Marshal.Copy throw.
                if(iSize > 0)
                    Marshal.Copy(rBuffer, pBuffer, 0, iSize);//copy the buffer of the point
            }
            finally
            {
                // The finally block frees the native block even when Marshal.Copy throws.
                Marshal.FreeHGlobal(rBuffer);
            }
            return GC_ERROR.GC_ERR_SUCCESS;
        }

        /// <summary>
        /// Mirror of the read wrapper: managed bytes are copied into temporary native memory, then
        /// the private write import is called. piType is passed by ref, so any value native code
        /// writes to it reaches the caller.
        /// </summary>
        public static GC_ERROR CN_WriteFrameGrabber(IntPtr pCamera, int iInfoCmd, ref int piType, ref Byte[] pBuffer, ref int iSize)
        {
            // The caller's iSize is sent as the size. Any value native code writes back into size
            // is not copied into iSize.
            IntPtr size = new System.IntPtr(iSize);
            IntPtr rBuffer = Marshal.AllocHGlobal(pBuffer.Length);
            // The guard runs after allocation, so the block is freed before the early return. For
            // example, iSize 0 gives GC_ERR_INVALID_PARAMETER and no native call is made.
            if (iSize <= 0)
            {
                Marshal.FreeHGlobal(rBuffer);
                return GC_ERROR.GC_ERR_INVALID_PARAMETER;
            }
            // The initial value is only needed so that result is definitely assigned. If
            // Marshal.Copy throws, the exception propagates and this value is never returned.
            GC_ERROR result = GC_ERROR.GC_ERR_ERROR;
            try
            {
                // The first iSize bytes of pBuffer are copied. If iSize exceeds pBuffer.Length,
                // Marshal.Copy throws before the native call is reached.
                Marshal.Copy(pBuffer, 0, rBuffer, iSize);
                // The native write receives the unmanaged copy. Its GC_ERROR result is returned
                // unchanged.
                result = CN_WriteFrameGrabber(pCamera, iInfoCmd, ref piType, rBuffer, ref size);
            }
            finally
            {
                // The native block is freed on every path, whether the write succeeded, failed or
                // threw.
                Marshal.FreeHGlobal(rBuffer);
            }
            return result;
        }

        #endregion
        #endregion

    }
}
