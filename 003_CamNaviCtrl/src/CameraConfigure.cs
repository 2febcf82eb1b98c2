/*
 * Wraps one native configuration handle and hands out typed node wrappers for its parameters. Nine
 * fixed parameters (Width, Height, PayloadSize, SCPPacketSize, TLParamsLocked, PixelFormat,
 * AcquisitionMode, AcquisitionStart, AcquisitionStop) are looked up lazily, each through its own
 * native call, and cached in fields; the read-only properties just call those getters. Lookups by
 * name use a separate native call per node type and are never cached. Every lookup returns null
 * when the native side returns a zero pointer.
 */
using System;
using System.Text;

namespace CamNaviCtrl
{
    /// <summary>
    /// 相机参数配置接口。
    /// </summary>
    public class CameraConfigure
    {
        /// <summary>
        /// 相机参数配置类的构造函数。
        /// </summary>
        public CameraConfigure(IntPtr pConfigure)
        {
            // The pointer is stored without a zero check. Camera constructs this class only after
            // confirming the pointer is non-zero.
            m_pConfigure = pConfigure;
        }

        /// <summary>
        /// 获取图像宽度结点。
        /// </summary>
        public NodeInt GetWidth()
        {
            // Lazy cache: only a successful lookup is stored, so after a zero pointer the next
            // call tries the native lookup again. Once set, the same NodeInt is returned for the
            // life of this object.
            if (m_pcWidth == null)
            {
                IntPtr pNode = System.IntPtr.Zero;
                pNode = CamNaviApi.CN_GetCameraWidth(m_pConfigure);
                if (pNode == System.IntPtr.Zero)
                {
                    return null;
                }
                m_pcWidth = new NodeInt(pNode);
            }

            return m_pcWidth;
        }

        /// <summary>
        /// 获取图像高度结点。
        /// </summary>
        public NodeInt GetHeight()
        {
            // Same cache-on-success rule as GetWidth, backed by m_pcHeight.
            if (m_pcHeight == null)
            {
                IntPtr pNode = System.IntPtr.Zero;
                pNode = CamNaviApi.CN_GetCameraHeight(m_pConfigure);
                if (pNode == System.IntPtr.Zero)
                {
                    return null;
                }
                m_pcHeight = new NodeInt(pNode);
            }

            return m_pcHeight;
        }

        /// <summary>
        /// 获取图像像素个数结点。
        /// </summary>
        public NodeInt GetPayloadSize()
        {
            // Same rule again. PayloadSize is cached independently of Width and Height, so it is
            // not recomputed when they change on this side.
            if (m_pcPayloadSize == null)
            {
                IntPtr pNode = System.IntPtr.Zero;
                pNode = CamNaviApi.CN_GetCameraPayloadSize(m_pConfigure);
                if (pNode == System.IntPtr.Zero)
                {
                    return null;
                }
                m_pcPayloadSize = new NodeInt(pNode);
            }

            return m_pcPayloadSize;
        }

        /// <summary>
        /// 获取图像包大小结点。
        /// </summary>
        public NodeInt GetSCPPacketSize()
        {
            // Cached the same way; after one successful lookup, later calls do not query the
            // native side again.
            if (m_pcSCPPacketSize == null)
            {
                IntPtr pNode = System.IntPtr.Zero;
                pNode = CamNaviApi.CN_GetCameraSCPPacketSize(m_pConfigure);
                if (pNode == System.IntPtr.Zero)
                {
                    return null;
                }
                m_pcSCPPacketSize = new NodeInt(pNode);
            }

            return m_pcSCPPacketSize;
        }

        /// <summary>
        /// 获取设置相机传输参数使能结点。
        /// </summary>
        public NodeInt GetTLParamsLocked()
        {
            // Same lazy pattern; the node is wrapped as NodeInt like the size nodes.
            if (m_pcTLParamsLocked == null)
            {
                IntPtr pNode = System.IntPtr.Zero;
                pNode = CamNaviApi.CN_GetCameraTLParamsLocked(m_pConfigure);
                if (pNode == System.IntPtr.Zero)
                {
                    return null;
                }
                m_pcTLParamsLocked = new NodeInt(pNode);
            }

            return m_pcTLParamsLocked;
        }

        /// <summary>
        /// 获取图像格式结点。
        /// </summary>
        public NodeEnum GetPixelFormat()
        {
            // Enum-typed nodes follow the same cache-on-success rule but are wrapped in NodeEnum.
            if (m_pcPixelFormat == null)
            {
                IntPtr pNode = System.IntPtr.Zero;
                pNode = CamNaviApi.CN_GetCameraPixelFormat(m_pConfigure);
                if (pNode == System.IntPtr.Zero)
                {
                    return null;
                }
                m_pcPixelFormat = new NodeEnum(pNode);
            }

            return m_pcPixelFormat;
        }

        /// <summary>
        /// 获取采集模式结点。
        /// </summary>
        public NodeEnum GetAcquisitionMode()
        {
            // Cached in m_pcAcquisitionMode under the same rule as PixelFormat.
            if (m_pcAcquisitionMode == null)
            {
                IntPtr pNode = System.IntPtr.Zero;
                pNode = CamNaviApi.CN_GetCameraAcquisitionMode(m_pConfigure);
                if (pNode == System.IntPtr.Zero)
                {
                    return null;
                }
                m_pcAcquisitionMode = new NodeEnum(pNode);
            }

            return m_pcAcquisitionMode;
        }

        /// <summary>
        /// 获取触发采集开始指令结点。
        /// </summary>
        public NodeComd GetAcquisitionStart()
        {
            // Command nodes are cached the same way but wrapped in NodeComd; fetching the node
            // does not itself run the command.
            if (m_pcAcquisitionStart == null)
            {
                IntPtr pNode = System.IntPtr.Zero;
                pNode = CamNaviApi.CN_GetCameraAcquisitionStart(m_pConfigure);
                if (pNode == System.IntPtr.Zero)
                {
                    return null;
                }
                m_pcAcquisitionStart = new NodeComd(pNode);
            }

            return m_pcAcquisitionStart;
        }

        /// <summary>
        /// 获取触发采集停止指令结点。
        /// </summary>
        public NodeComd GetAcquisitionStop()
        {
            // Same as GetAcquisitionStart, backed by its own field and native call.
            if (m_pcAcquisitionStop == null)
            {
                IntPtr pNode = System.IntPtr.Zero;
                pNode = CamNaviApi.CN_GetCameraAcquisitionStop(m_pConfigure);
                if (pNode == System.IntPtr.Zero)
                {
                    return null;
                }
                m_pcAcquisitionStop = new NodeComd(pNode);
            }

            return m_pcAcquisitionStop;
        }

        /// <summary>
        /// 获取指定名称的目录类参数。如果失败，返回 NULL。
        /// </summary>
        public NodeCategory GetCategoryNode(string strNodeName)
        {
            // Name-based lookups skip the cache. Each call makes a native lookup and returns a new
            // wrapper, so two calls with the same name give two distinct objects.
            IntPtr pNode = System.IntPtr.Zero;

            // The name is copied into a StringBuilder because the native lookup takes one.
            StringBuilder strName = new StringBuilder();
            strName.Append(strNodeName);
            pNode = CamNaviApi.CN_GetCameraCategoryNode(m_pConfigure, strName);
            if (pNode == System.IntPtr.Zero)
            {
                return null;
            }

            NodeCategory cNode = new NodeCategory(pNode);
            return cNode;
        }

        /// <summary>
        /// 获取指定名称的布尔型参数。如果失败，返回 NULL。
        /// </summary>
        public NodeBool GetBoolNode(string strNodeName)
        {
            IntPtr pNode = System.IntPtr.Zero;

            StringBuilder strName = new StringBuilder();
            strName.Append(strNodeName);
            // Each typed getter calls its own native function, and the wrapper type comes from
            // which getter was used, not from inspecting the node.
            pNode = CamNaviApi.CN_GetCameraBoolNode(m_pConfigure, strName);
            if (pNode == System.IntPtr.Zero)
            {
                return null;
            }

            NodeBool cNode = new NodeBool(pNode);
            return cNode;
        }

        /// <summary>
        /// 获取指定名称的枚举型参数。如果失败，返回 NULL。
        /// </summary>
        public NodeEnum GetEnumNode(string strNodeName)
        {
            IntPtr pNode = System.IntPtr.Zero;
            StringBuilder strName = new StringBuilder();
            strName.Append(strNodeName);

            // As with the other named getters, a zero pointer from the native side becomes null,
            // and nothing is stored in a field.
            pNode = CamNaviApi.CN_GetCameraEnumNode(m_pConfigure, strName);
            if (pNode == System.IntPtr.Zero)
            {
                return null;
            }

            NodeEnum cNode = new NodeEnum(pNode);
            return cNode;
        }

        /// <summary>
        /// 获取指定名称的整数型参数。如果失败，返回 NULL。
        /// </summary>
        public NodeInt GetIntNode(string strNodeName)
        {
            IntPtr pNode = System.IntPtr.Zero;

            StringBuilder strName = new StringBuilder();
            strName.Append(strNodeName);

            // Integer nodes found by name are not shared with the cached Width or Height wrappers,
            // even if the name refers to the same parameter.
            pNode = CamNaviApi.CN_GetCameraIntNode(m_pConfigure, strName);
            if (pNode == System.IntPtr.Zero)
            {
                return null;
            }

            NodeInt cNode = new NodeInt(pNode);
            return cNode;
        }

        /// <summary>
        /// 获取指定名称的浮点数型参数。如果失败，返回 NULL。
        /// </summary>
        public NodeFloat GetFloatNode(string strNodeName)
        {
            IntPtr pNode = System.IntPtr.Zero;

            StringBuilder strName = new StringBuilder();
            strName.Append(strNodeName);

            // Float nodes have no fixed getter here, so this name-based path is the only way to
            // reach them.
            pNode = CamNaviApi.CN_GetCameraFloatNode(m_pConfigure, strName);
            if (pNode == System.IntPtr.Zero)
            {
                return null;
            }

            NodeFloat cNode = new NodeFloat(pNode);
            return cNode;
        }

        /// <summary>
        /// 获取指定名称的命令型参数。如果失败，返回 NULL。
        /// </summary>
        public NodeComd GetComdNode(string strNodeName)
        {
            IntPtr pNode = System.IntPtr.Zero;

            StringBuilder strName = new StringBuilder();
            strName.Append(strNodeName);

            // Returns a new NodeComd each time, unlike the cached AcquisitionStart and
            // AcquisitionStop nodes.
            pNode = CamNaviApi.CN_GetCameraComdNode(m_pConfigure, strName);
            if (pNode == System.IntPtr.Zero)
            {
                return null;
            }

            NodeComd cNode = new NodeComd(pNode);
            return cNode;
        }

        /// <summary>
        /// 获取指定名称的字符串型参数。如果失败，返回 NULL。
        /// </summary>
        public NodeString GetStringNode(string strNodeName)
        {
            IntPtr pNode = System.IntPtr.Zero;

            StringBuilder strName = new StringBuilder();
            strName.Append(strNodeName);

            // String nodes are available only by name and follow the same uncached,
            // null-on-failure rule.
            pNode = CamNaviApi.CN_GetCameraStringNode(m_pConfigure, strName);
            if (pNode == System.IntPtr.Zero)
            {
                return null;
            }

            NodeString cNode = new NodeString(pNode);
            return cNode;
        }

        #region member properties
        /// <summary>
        /// 图像宽度结点。
        /// </summary>
        public NodeInt Width
        {
            // The properties call the getters, so reading one can trigger the native lookup and
            // can return null.
            get
            {
                return GetWidth();
            }
        }

        /// <summary>
        /// 图像高度结点。
        /// </summary>
        public NodeInt Height
        {
            get
            {
                return GetHeight();
            }
        }

        /// <summary>
        /// 图像像素个数结点。
        /// </summary>
        public NodeInt PayloadSize
        {
            get
            {
                return GetPayloadSize();
            }
        }

        /// <summary>
        /// 图像包大小结点。
        /// </summary>
        public NodeInt SCPPacketSize
        {
            get
            {
                return GetSCPPacketSize();
            }
        }

        /// <summary>
        /// 设置相机传输参数使能结点。
        /// </summary>
        public NodeInt TLParamsLocked
        {
            get
            {
                return GetTLParamsLocked();
            }
        }

        /// <summary>
        /// 图像格式结点。
        /// </summary>
        public NodeEnum PixelFormat
        {
            // Enum properties share the cache with GetPixelFormat and GetAcquisitionMode, so the
            // getter and the property return the same object.
            get
            {
                return GetPixelFormat();
            }
        }

        /// <summary>
        /// 采集模式结点。
        /// </summary>
        public NodeEnum AcquisitionMode
        {
            get
            {
                return GetAcquisitionMode();
            }
        }

        /// <summary>
        /// 触发采集开始指令结点。
        /// </summary>
        public NodeComd AcquisitionStart
        {
            // The command properties return the cached NodeComd from their getters.
            get
            {
                return GetAcquisitionStart();
            }
        }

        /// <summary>
        /// 触发采集停止指令结点。
        /// </summary>
        public NodeComd AcquisitionStop
        {
            get
            {
                return GetAcquisitionStop();
            }
        }
        #endregion

        /// <summary>
        /// Starts as zero and is replaced by the constructor argument.
        /// </summary>
        private IntPtr m_pConfigure = new IntPtr();

        /// <summary>
        /// Per-instance node cache; null means the node has not yet been found successfully.
        /// </summary>
        private NodeInt m_pcWidth;
        private NodeInt m_pcHeight;
        private NodeInt m_pcPayloadSize;
        private NodeInt m_pcSCPPacketSize;
        private NodeInt m_pcTLParamsLocked;
        private NodeEnum m_pcPixelFormat;
        private NodeEnum m_pcAcquisitionMode;
        private NodeComd m_pcAcquisitionStart;
        private NodeComd m_pcAcquisitionStop;
    }
}  
