/*
 * Tests the CamNaviCtrl library in process, with no program in between. xUnit builds a new class
 * instance for each test, so the constructor opens the first camera and its two configure objects
 * again every time. The tests cover node lookups and range checks, round trips through card
 * registers and frame-grabber memory, grabbing into host buffers, timeouts, unknown camera IDs,
 * and writes that are refused but keep the old value. The grab tests follow one order: optionally
 * SetBuffer, then AcquisitionStart on the camera, then StartAcq on the host, then GetImage, and
 * finally StopAcq or ReleaseCamera.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using CamNaviCtrl;
using Xunit;

namespace CamNavi.Tests
{
    /// <summary>
    /// The library's jobs that no program makes, and the rules they rest on, in process against
    /// the stand-in's default setup (cameras CAM0 and CAM1 and the card).
    /// </summary>
    public class LibraryTests
    {
        readonly CameraManager manager = new CameraManager();
        readonly Camera camera;
        readonly CameraConfigure configure;
        readonly CardConfigure card;

        /// <summary>
        /// The lookup order is fixed: the index gives an ID, the ID gives the Camera, and the
        /// Camera gives both configure objects. The camera and card features then come from
        /// separate node trees.
        /// </summary>
        public LibraryTests()
        {
            camera = manager.GetCamera(manager.GetCameraID(0));
            configure = camera.GetCameraConfigure();
            card = camera.GetCardConfigure();
        }

        [Fact]
        public void CategoriesListTheirFeaturesWithTheirTypes()
        {
            // Feature indices run from 0 to GetNumFeatures() - 1. Names and types line up by
            // index, so index 2 is PixelFormat, an enumeration.
            NodeCategory format = configure.GetCategoryNode("ImageFormatControl");
            Assert.Equal(5u, format.GetNumFeatures());
            Assert.Equal(new[] { "Width", "Height", "PixelFormat", "PayloadSize", "DeviceUserID" },
                Enumerable.Range(0, 5).Select(i => format.GetFeatureName((uint)i)));
            Assert.Equal(new[] { EFeatureType.featureIInteger, EFeatureType.featureIInteger,
                EFeatureType.featureIEnumeration, EFeatureType.featureIInteger, EFeatureType.featureIString },
                Enumerable.Range(0, 5).Select(i => format.GetFeatureType((uint)i)));

            // The card has its own categories. In OneShotControl the command
            // OneShotTriggerSoftware sits at index 2, between an enumeration and an integer.
            NodeCategory oneShot = card.GetCategoryNode("OneShotControl");
            Assert.Equal(4u, oneShot.GetNumFeatures());
            Assert.Equal("OneShotTriggerSoftware", oneShot.GetFeatureName(2));
            Assert.Equal(new[] { EFeatureType.featureIBoolean, EFeatureType.featureIEnumeration,
                EFeatureType.featureICommand, EFeatureType.featureIInteger },
                Enumerable.Range(0, 4).Select(i => oneShot.GetFeatureType((uint)i)));
        }

        [Fact]
        public void StringFeaturesReadWriteAndTellTheirMaxLength()
        {
            // DeviceUserID starts as "Left" and allows 16 characters, so "Inspection-7" at 12
            // characters fits.
            NodeString user = configure.GetStringNode("DeviceUserID");
            Assert.Equal("Left", user.Value);
            Assert.Equal(16, user.MaxLength);
            Assert.Equal(GC_ERROR.GC_ERR_SUCCESS, user.SetValue("Inspection-7"));
            Assert.Equal("Inspection-7", user.Value);

            NodeString name = card.GetStringNode("CardName");
            Assert.Equal("LightCard", name.Value);
            Assert.Equal(80, name.MaxLength);
            // Setting the Value property writes just as SetValue does, but it gives back no error
            // code.
            name.Value = "Line A light";
            Assert.Equal("Line A light", name.Value);
            // This name is 75 characters, just under the MaxLength of 80, and it reads back whole.
            name.Value = "Line A light, station 4, left camera 01, ring light white, 24 V, 30 mm lens";
            Assert.Equal("Line A light, station 4, left camera 01, ring light white, 24 V, 30 mm lens", name.Value);
            // A node built on a zero handle still reads, and gives an empty string.
            Assert.Equal("", new NodeString(IntPtr.Zero).Value);
        }

        [Fact]
        public void CardRegistersKeepWhatIsWritten()
        {
            // The register write passes 4 bytes at 0x2000. The read gives the same value and
            // reports the size as 4. The next word, 0x2004, was never written and reads 0.
            uint value = 0xCAFE0042;
            ulong size = 4;
            Assert.Equal(GC_ERROR.GC_ERR_SUCCESS, card.WriteRegData(0x2000, ref value, ref size));
            Assert.Equal(GC_ERROR.GC_ERR_SUCCESS, card.ReadRegData(0x2000, out uint read, out size));
            Assert.Equal(0xCAFE0042u, read);
            Assert.Equal(4ul, size);
            card.ReadRegData(0x2004, out read, out size);
            Assert.Equal(0u, read);
        }

        [Fact]
        public void FrameGrabberMemoryKeepsWhatIsWritten()
        {
            // Both memory areas are written with the string data type. The later reads show that
            // each area keeps its own text and the user write does not overwrite the system area.
            foreach (var (command, text) in new[] { (DEVICE_INFO_CMD_LIST.DEVICE_INFO_SYSTEM_MEMORY, "system area"),
                (DEVICE_INFO_CMD_LIST.DEVICE_INFO_USER_MEMORY, "user") })
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                int type = (int)INFO_DATATYPE_LIST.INFO_DATATYPE_STRING, size = bytes.Length;
                Assert.Equal(GC_ERROR.GC_ERR_SUCCESS, camera.WriteFrameGrabber((int)command, ref type, ref bytes, ref size));
            }
            var buffer = new byte[64];
            // readSize goes in as the buffer's capacity of 64 and comes back as the number of
            // bytes filled. That is why it is reset before the second read.
            int readType = 0, readSize = buffer.Length;
            Assert.Equal(GC_ERROR.GC_ERR_SUCCESS, camera.ReadFrameGrabber(
                (int)DEVICE_INFO_CMD_LIST.DEVICE_INFO_SYSTEM_MEMORY, ref readType, ref buffer, ref readSize));
            Assert.Equal("system area", Encoding.ASCII.GetString(buffer, 0, readSize));
            Assert.Equal((int)INFO_DATATYPE_LIST.INFO_DATATYPE_STRING, readType);
            readSize = buffer.Length;
            camera.ReadFrameGrabber((int)DEVICE_INFO_CMD_LIST.DEVICE_INFO_USER_MEMORY, ref readType, ref buffer, ref readSize);
            Assert.Equal("user", Encoding.ASCII.GetString(buffer, 0, readSize));
        }

        [Fact]
        public void HostBuffersHoldFramesUntilReleasedAndReleaseCameraEndsTheGrab()
        {
            // The payload is one byte per pixel: 640 × 480 = 307200 bytes, and each of the two
            // host buffers gets that size.
            uint payload = (uint)configure.PayloadSize.Value;
            Assert.Equal(640u * 480u, payload);
            Assert.Equal(GC_ERROR.GC_ERR_SUCCESS, camera.SetBuffer(2, payload));
            // The camera must be told to send before the host starts capturing. The 600 ms sleep
            // lets more frames arrive than the two buffers can hold.
            configure.AcquisitionStart.Execute();
            Assert.Equal(GC_ERROR.GC_ERR_SUCCESS, camera.StartAcq(CamNaviConst.CONTINUOUS_ACQUISITION));
            Thread.Sleep(600);

            // Both buffers filled with frames 0 and 1; the frames after them found none and dropped.
            Assert.Equal(0, camera.GetImage(1000).ImageBase[0]);
            EvtImgData image = camera.GetImage(1000);
            Assert.Equal(new byte[] { 1, 2 }, image.ImageBase.Take(2));
            Assert.Equal(2, image.ImageBase[640]);   // row 1 starts one higher
            // The frame-0 image was never released and frame 1 is still held, so neither buffer is
            // free and GetImage times out with null.
            Assert.Null(camera.GetImage(300));
            // Releasing frees one buffer. Frames that came while both buffers were held were
            // dropped, so the next frame number is above 2.
            image.ReleaseImage();
            Assert.True(camera.GetImage(1000).ImageBase[0] > 2);

            // Releasing by ID stops the grab, so GetImage gives null. An ID that names no camera
            // gives GC_ERR_INVALID_ID instead.
            Assert.Equal(GC_ERROR.GC_ERR_SUCCESS, manager.ReleaseCamera(manager.GetCameraID(0)));
            Assert.Null(camera.GetImage(300));
            Assert.Equal(GC_ERROR.GC_ERR_INVALID_ID, manager.ReleaseCamera("NO-SUCH-CAMERA"));
        }

        [Fact]
        public void GetImageCopiesTheWholeFrameAfterTheImageGrows()
        {
            configure.AcquisitionStart.Execute();
            camera.StartAcq(1);
            Assert.Equal(640 * 480, camera.GetImage(1000).ImageBase.Length);
            camera.StopAcq();
            // Height is changed between StopAcq and StartAcq. The next image is 640 × 960 = 614400
            // bytes long rather than the old 307200.
            configure.Height.Value = 960;
            camera.StartAcq(1);
            EvtImgData image = camera.GetImage(1000);
            Assert.Equal(640 * 960, image.ImageBase.Length);
            // Row 959 starts at 640 × 959 = 613760, and its first pixel is (0 + 0 + 959) mod 256 =
            // 191.
            Assert.Equal(959 % 256, image.ImageBase[640 * 959]);   // frame 0, last row
            camera.StopAcq();
        }

        [Fact]
        public void RangesOfFloatAndIntNodesAndCommandDone()
        {
            NodeFloat low = configure.GetFloatNode("PwmLowPeriod");
            Assert.Equal((10.0, 100000.0, 0.5), (low.Min, low.Max, low.Inc));
            NodeInt width = configure.Width;
            Assert.Equal((16L, 4096L, 16L), (width.Min, width.Max, width.Inc));
            NodeComd trigger = configure.GetComdNode("PwmTriggerSoftware");
            // IsDone is false before Execute and true after it.
            Assert.False(trigger.IsDone);
            trigger.Execute();
            Assert.True(trigger.IsDone);
        }

        [Fact]
        public void ACameraOfAnUnknownIdGivesNothing()
        {
            // An unknown ID still gives a Camera object. Its getters return null and its actions
            // return GC_ERR_INVALID_HANDLE.
            Camera unknown = manager.GetCamera("NO-SUCH-CAMERA");
            Assert.Null(unknown.GetCameraConfigure());
            Assert.Null(unknown.GetCardConfigure());
            Assert.Null(unknown.GetDigitalInput(0));
            Assert.Null(unknown.GetImage(10));
            Assert.Equal(GC_ERROR.GC_ERR_INVALID_HANDLE, unknown.StartAcq(10));
            Assert.Equal(GC_ERROR.GC_ERR_INVALID_HANDLE, unknown.SetBuffer(2, 16));
        }

        [Fact]
        public void GetImageGivesNullOnceItsTimeoutPasses()
        {
            // Host capture runs, but without AcquisitionStart the camera sends nothing.
            camera.StartAcq(1);
            var watch = Stopwatch.StartNew();
            // A 400 ms timeout must take at least 350 ms, so the call really waits. The 3000 ms
            // upper bound leaves room for a slow machine.
            Assert.Null(camera.GetImage(400));
            Assert.InRange(watch.ElapsedMilliseconds, 350, 3000);
            camera.StopAcq();
        }

        [Fact]
        public void ARefusedWriteReturnsItsErrorAndKeepsTheValue()
        {
            // 1000 lies within 16..4096, but 1000 is not a multiple of the increment of 16, so the
            // write is refused and 640 stays. PixelFormat 5 is likewise refused and keeps its
            // value, and 17 characters is one more than DeviceUserID's MaxLength.
            Assert.Equal(GC_ERROR.GC_ERR_INVALID_VALUE, configure.Width.SetValue(1000));   // off the increment
            Assert.Equal(640, configure.Width.Value);
            Assert.Equal(GC_ERROR.GC_ERR_INVALID_VALUE, configure.PixelFormat.SetValue(5));
            Assert.Equal(0x01080001, configure.PixelFormat.Value);
            NodeString user = configure.GetStringNode("DeviceUserID");
            Assert.Equal(GC_ERROR.GC_ERR_INVALID_VALUE, user.SetValue(new string('x', 17)));
            Assert.Equal("Left", user.Value);
        }

        [Fact]
        public void FrameGrabberWritesOfNoBytesAndFailedReadsChangeNothing()
        {
            byte[] bytes = Encoding.ASCII.GetBytes("kept");
            int type = (int)INFO_DATATYPE_LIST.INFO_DATATYPE_STRING, size = bytes.Length;
            const int user = (int)DEVICE_INFO_CMD_LIST.DEVICE_INFO_USER_MEMORY;
            camera.WriteFrameGrabber(user, ref type, ref bytes, ref size);
            // A write of zero bytes is refused with GC_ERR_INVALID_PARAMETER.
            size = 0;
            Assert.Equal(GC_ERROR.GC_ERR_INVALID_PARAMETER, camera.WriteFrameGrabber(user, ref type, ref bytes, ref size));

            var buffer = new byte[] { 9, 9, 9 };
            // A 3-byte buffer cannot hold the 4 bytes of "kept". The read fails and leaves both
            // the buffer and the size of 3 as they were.
            int small = buffer.Length;
            Assert.Equal(GC_ERROR.GC_ERR_BUFFER_TOO_SMALL, camera.ReadFrameGrabber(user, ref type, ref buffer, ref small));
            Assert.Equal(new byte[] { 9, 9, 9 }, buffer);
            Assert.Equal(3, small);

            buffer = new byte[8];
            size = buffer.Length;
            camera.ReadFrameGrabber(user, ref type, ref buffer, ref size);
            // The full read still gives "kept", so neither the refused write nor the failed read
            // changed the stored text.
            Assert.Equal("kept", Encoding.ASCII.GetString(buffer, 0, size));
        }
    }
}
