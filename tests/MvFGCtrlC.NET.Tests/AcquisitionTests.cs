/*
 * Drives the frame-grabber wrapper along its whole chain. CSystem lists and opens cards, a
 * CInterface lists and opens cameras, a CDevice opens a stream, and the CStream grabs into driver
 * buffers, announced buffers or CMultiBuffer groups, or into callbacks. Every open needs its
 * parent open and the parent's list updated first, and closing a parent makes the child handles
 * return MV_FG_ERR_INVALID_HANDLE. All tests share one static CSystem and the process-wide card
 * state, so they must not run in parallel. Frame contents are checked against Pattern.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using MvFGCtrlC.NET;
using Xunit;
using static MvFGCtrlC.NET.CErrorCode;
using Q = MvFGCtrlC.NET.MV_FG_BUFFER_QUEUE_TYPE;

// The stand-in's machine is process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// F1-F9 and F13 on the stand-in (stubs/MVFGControl): cards CXP0 (CXP0-CAM0 Mono8 64x48,
// CXP0-CAM1 BayerRG8 64x48, CXP0-CAM2 HB Mono8 64x48) and CL0 (CL0-CAM0 BayerGB8 32x24); pixel (x, y)
// of frame n is x + 2y + 3n.
public class AcquisitionTests
{
    /// <summary>
    /// Both card-type flags together, so every list update in these tests finds both CXP0 and CL0.
    /// </summary>
    const uint AllCards = CParamDefine.MV_FG_CXP_INTERFACE | CParamDefine.MV_FG_CAMERALINK_INTERFACE;
    static readonly CSystem Sys = new CSystem();

    /// <summary>
    /// Opens the named card, camera and stream 0 in order and closes them in reverse on Dispose;
    /// the return codes from closing are ignored.
    /// </summary>
    sealed class Rig : IDisposable
    {
        public CInterface Card; public CDevice Dev; public CStream S;
        public Rig(string cardId, string camId)
        {
            bool changed = false;
            Ok(Sys.UpdateInterfaceList(AllCards, ref changed)); Ok(Sys.OpenInterfaceByID(cardId, 0, out Card));
            Ok(Card.UpdateDeviceList(ref changed)); Ok(Card.OpenDeviceByID(camId, out Dev)); Ok(Dev.OpenStream(0, out S));
        }
        public void Dispose() { S.CloseStream(); Dev.CloseDevice(); Card.CloseInterface(); }
    }

    static void Ok(int r) => Assert.Equal(0, r);
    /// <summary>
    /// Polls the condition for up to 2000 ms and fails the test if it never holds.
    /// </summary>
    static void Until(Func<bool> f) => Assert.True(SpinWait.SpinUntil(f, 2000));
    /// <summary>
    /// Builds the expected frame: pixel i sits at x = i % w and y = i / w and holds x + 2y + 3n,
    /// truncated to a byte. For example, with w = 32, i = 33 and n = 1, the value is 1 + 2 + 3 = 6.
    /// </summary>
    static byte[] Pattern(uint w, uint h, ulong n) => Enumerable.Range(0, (int)(w * h)).Select(i => (byte)(i % w + 2 * (i / w) + 3 * (long)n)).ToArray();
    /// <summary>
    /// Copies len bytes out of native memory into a new managed array.
    /// </summary>
    static byte[] Read(IntPtr p, uint len) { var d = new byte[len]; Marshal.Copy(p, d, 0, (int)len); return d; }
    static MV_FG_BUFFER_INFO Info(CBuffer b) { var i = new MV_FG_BUFFER_INFO(); Ok(b.GetBufferInfo(ref i)); return i; }

    /// <summary>
    /// The version must start with digits, a dot and digits and contain no NUL characters, so
    /// trailing padding from a fixed-size buffer would fail the match.
    /// </summary>
    [Fact]
    public void SdkVersionIsReadable() => Assert.Matches(@"^\d+\.\d+[^\0]*$", Sys.GetSDKVersion()); // no padding

    [Fact]
    public void FindsCardsAndCameras()
    {
        bool changed = false; uint n = 0;
        Ok(Sys.UpdateInterfaceList(AllCards, ref changed));
        Ok(Sys.UpdateInterfaceList(AllCards, ref changed));
        // A second update with nothing new reports changed as false.
        Assert.False(changed);
        Ok(Sys.GetNumInterfaces(ref n));
        var found = new List<string>();
        for (uint i = 0; i < n; i++)
        {
            var info = new MV_FG_INTERFACE_INFO(); var dev = new MV_FG_DEVICE_INFO(); uint m = 0; CInterface card;
            Ok(Sys.GetInterfaceInfo(i, ref info));
            found.Add(info.nTLayerType + ":" + info.chInterfaceID);
            Ok(Sys.OpenInterface(i, out card));
            Ok(card.UpdateDeviceList(ref changed));
            // The first device-list update on each newly opened card reports a change.
            Assert.True(changed);
            Ok(card.GetNumDevices(ref m));
            for (uint j = 0; j < m; j++) { Ok(card.GetDeviceInfo(j, ref dev)); found.Add(dev.nDevType + ":" + dev.chDeviceID); }
            // Index m is one past the last camera, so it is refused.
            Assert.Equal(MV_FG_ERR_INVALID_INDEX, card.GetDeviceInfo(m, ref dev));
            Ok(card.CloseInterface());
        }
        // Each entry is "layer type:ID", cards followed by their cameras in enumeration order.
        Assert.Equal(new[] { "8:CXP0", "4:CXP0-CAM0", "4:CXP0-CAM1", "4:CXP0-CAM2", "4:CL0", "3:CL0-CAM0" }, found);

        var cl = new MV_FG_INTERFACE_INFO();
        // Updating with only the Camera Link flag shrinks the list, so index 0 becomes CL0 and
        // changed is true.
        Ok(Sys.UpdateInterfaceList(CParamDefine.MV_FG_CAMERALINK_INTERFACE, ref changed));
        Assert.True(changed);
        Ok(Sys.GetInterfaceInfo(0, ref cl));
        Assert.Equal("CL0", cl.chInterfaceID);
    }

    /// <summary>
    /// NoInlining keeps c confined to this frame, so the CInterface is unreachable once the method
    /// returns and its finalizer can run.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void OpenAndDrop() { CInterface c; Ok(Sys.OpenInterface(0, out c)); }

    [Fact]
    public void CardOpensByEveryFormAndListRelease()
    {
        bool changed = false; uint n = 9; CInterface c, c2;
        string cfg = Path.GetTempFileName();
        try
        {
            Ok(Sys.UpdateInterfaceList(AllCards, ref changed));
            // This opens card 1, CL0, by index with an extra integer argument; while it is open,
            // the same card cannot be opened again by its ID.
            Ok(Sys.OpenInterface(1, 1, out c));
            Assert.Equal(MV_FG_ERR_RESOURCE_IN_USE, Sys.OpenInterfaceByID("CL0", 0, out c2));
            Ok(c.CloseInterface());
            // The config-file form needs an existing path; a missing file gives
            // MV_FG_ERR_INVALID_PARAMETER.
            Ok(Sys.OpenInterface(1, cfg, out c)); Ok(c.CloseInterface());
            Assert.Equal(MV_FG_ERR_INVALID_PARAMETER, Sys.OpenInterface(1, cfg + ".missing", out c));
            Assert.Equal(MV_FG_ERR_INVALID_INDEX, Sys.OpenInterface(2, out c));
            Assert.Equal(MV_FG_ERR_INVALID_ID, Sys.OpenInterfaceByID("GEV9", 0, out c));

            OpenAndDrop(); // the finalizer of an unreachable CInterface closes its card
            // Card 0 stays in use until the finalizer closes it, so opening is retried after a
            // garbage collection, up to five times.
            for (int i = 0; i < 5 && Sys.OpenInterface(0, out c) != 0; i++) { GC.Collect(); GC.WaitForPendingFinalizers(); }
            Ok(c.CloseInterface());

            // Releasing the transport layer empties the card list, so the count drops to 0 and IDs
            // are unknown until the list is updated again.
            Ok(Sys.ReleaseTLayerResource(AllCards));
            Ok(Sys.GetNumInterfaces(ref n));
            Assert.Equal(0u, n);
            Assert.Equal(MV_FG_ERR_INVALID_ID, Sys.OpenInterfaceByID("CL0", 0, out c));
            Ok(Sys.UpdateInterfaceList(AllCards, ref changed));
            Assert.True(changed);
        }
        finally { File.Delete(cfg); }
    }

    [Fact]
    public void OpenCloseChainAnswersErrorCodes()
    {
        bool changed = false; uint n = 0; CInterface card; CDevice dev, dev2; CStream st, st2;
        Ok(Sys.UpdateInterfaceList(AllCards, ref changed));
        Ok(Sys.OpenInterface(0, out card));
        // The camera list is empty until UpdateDeviceList, so even index 0 is out of range.
        Assert.Equal(MV_FG_ERR_INVALID_INDEX, card.OpenDevice(0, out dev)); // device list not updated yet
        Ok(card.UpdateDeviceList(ref changed));
        Ok(card.OpenDevice(1, out dev));
        // Index 1 is CXP0-CAM1, which is already open, while CL0-CAM0 belongs to the other card
        // and is unknown here.
        Assert.Equal(MV_FG_ERR_RESOURCE_IN_USE, card.OpenDeviceByID("CXP0-CAM1", out dev2));
        Assert.Equal(MV_FG_ERR_INVALID_ID, card.OpenDeviceByID("CL0-CAM0", out dev2));
        Ok(dev.GetNumStreams(ref n));
        Assert.Equal(1u, n);
        Assert.Equal(MV_FG_ERR_INVALID_INDEX, dev.OpenStream(1, out st));
        Ok(dev.OpenStream(0, out st));
        Assert.Equal(MV_FG_ERR_RESOURCE_IN_USE, dev.OpenStream(0, out st2));

        Ok(st.CloseStream());
        // Once closed, the stream handle is dead, so a second close fails instead of succeeding
        // twice.
        Assert.Equal(MV_FG_ERR_INVALID_HANDLE, st.CloseStream());
        Ok(dev.CloseDevice());
        Assert.Equal(MV_FG_ERR_INVALID_HANDLE, dev.OpenStream(0, out st));
        // The wrapper is built over the same raw handle, so closing the card through card also
        // invalidates calls made through stale.
        var stale = new CInterface(card.GetHandle());
        Ok(card.CloseInterface());
        Assert.Equal(MV_FG_ERR_INVALID_HANDLE, stale.UpdateDeviceList(ref changed));
    }

    [Fact]
    public void GrabsWithDriverBuffersChunksAndStrategy()
    {
        using (var rig = new Rig("CL0", "CL0-CAM0"))
        {
            var s = rig.S; var a = new MV_FG_BUFFER_INFO(); MV_FG_BUFFER_INFO b = a, c = a; var chunk = new MV_FG_CHUNK_DATA_INFO();
            // Two driver buffers, so holding two frames leaves nothing to fill.
            Ok(s.SetBufferNum(2));
            Ok(s.StartAcquisition());
            Assert.Equal(MV_FG_ERR_CALLORDER, s.StartAcquisition());
            Ok(s.GetFrameBuffer(ref a, 1000));
            // The 32x24 CL0-CAM0 frame 0 arrives with two chunks.
            Assert.Equal(new[] { 32u, 24u, 0x0108000Au, 0u, 2u }, new[] { a.nWidth, a.nHeight, a.enPixelType, (uint)a.nFrameID, a.nNumChunks });
            Assert.Equal(Pattern(32, 24, 0), Read(a.pBuffer, a.nFilledSize));
            Ok(s.GetBufferChunkData(a, 1, ref chunk));
            // Chunk 1 holds the device timestamp as 8 bytes, read in the machine's byte order.
            Assert.Equal(a.nDevTimeStamp, BitConverter.ToUInt64(Read(chunk.pChunkData, chunk.nChunkLen), 0));
            Assert.Equal(MV_FG_ERR_INVALID_INDEX, s.GetBufferChunkData(a, 2, ref chunk));

            Ok(s.GetFrameBuffer(ref b, 1000));
            Assert.Equal(1ul, b.nFrameID);
            // Both buffers are held, so no frame can be delivered within 50 ms.
            Assert.Equal(MV_FG_ERR_TIMEOUT, s.GetFrameBuffer(ref c, 50)); // both buffers held
            Ok(s.ReleaseFrameBuffer(a));
            // A buffer can be released only once, and after release its chunk data is gone.
            Assert.Equal(MV_FG_ERR_CALLORDER, s.ReleaseFrameBuffer(a));
            Assert.Equal(MV_FG_ERR_NO_DATA, s.GetBufferChunkData(a, 0, ref chunk));
            Ok(s.GetFrameBuffer(ref c, 1000));
            // The freed buffer is refilled with a newer frame, and chunk 0 carries that frame's
            // ID.
            Assert.Equal(a.pBuffer, c.pBuffer);
            Ok(s.GetBufferChunkData(c, 0, ref chunk));
            Assert.Equal(c.nFrameID, BitConverter.ToUInt64(Read(chunk.pChunkData, 8), 0));
            Assert.True(c.nFrameID > 1);
            Ok(s.ReleaseFrameBuffer(b)); Ok(s.ReleaseFrameBuffer(c));
            Ok(s.StopAcquisition());

            // After stop, all buffers go back to input and are then moved straight to output
            // unfilled, so a zero-timeout fetch returns one with 0 bytes filled.
            Ok(s.FlushQueue(Q.MV_FG_BUFFER_QUEUE_ALL_TO_INPUT));
            Ok(s.FlushQueue(Q.MV_FG_BUFFER_QUEUE_INPUT_TO_OUTPUT));
            Ok(s.GetFrameBuffer(ref c, 0));
            Assert.Equal(0u, c.nFilledSize);
            // Discarding every queue leaves nothing to fetch, and since the stream is not
            // acquiring the fetch fails with MV_FG_ERR_CALLORDER rather than timing out.
            Ok(s.FlushQueue(Q.MV_FG_BUFFER_QUEUE_ALL_DISCARD));
            Assert.Equal(MV_FG_ERR_CALLORDER, s.GetFrameBuffer(ref c, 0)); // nothing left, not acquiring

            // With LatestImagesOnly, the 100 ms wait lets older frames be dropped, so the first
            // fetch returns frame 5 or later.
            Ok(s.SetGrabStrategy(MV_FG_GRAB_STRATEGY.MV_FG_GrabStrategy_LatestImagesOnly, false));
            Ok(s.StartAcquisition()); Thread.Sleep(100);
            Ok(s.GetFrameBuffer(ref c, 1000));
            Assert.True(c.nFrameID >= 5, "frame " + c.nFrameID); // the newest, not the first
            Ok(s.StopAcquisition());
        }
    }

    [Fact]
    public void GrabsIntoAnnouncedBuffers()
    {
        using (var rig = new Rig("CXP0", "CXP0-CAM0"))
        {
            var s = rig.S; uint size = 0; CBuffer b0, b1, bad, got; IntPtr pb = IntPtr.Zero, pp = IntPtr.Zero;
            // Payload is one Mono8 frame of 64x48 pixels, 3072 bytes.
            Ok(s.GetPayloadSize(ref size));
            Assert.Equal(64u * 48, size);
            IntPtr p0 = CSystem.MV_MEM_Alloc(size, 4096), p1 = CSystem.MV_MEM_Alloc(size, 4096);
            // The pPrivate values 100 and 101 travel with each buffer and come back in its info
            // and on revoke.
            Ok(s.AnnounceBuffer(p0, size, (IntPtr)100, out b0)); Ok(s.AnnounceBuffer(p1, size, (IntPtr)101, out b1));
            // Memory that is already announced cannot be announced twice, and a size one byte
            // below the payload is refused.
            Assert.Equal(MV_FG_ERR_INVALID_BUFFER, s.AnnounceBuffer(p0, size, IntPtr.Zero, out bad));
            Assert.Equal(MV_FG_ERR_BUFFER_TOO_SMALL, s.AnnounceBuffer(p0 + 1, size - 1, IntPtr.Zero, out bad));
            Ok(s.StartAcquisition());
            Assert.Equal(MV_FG_ERR_TIMEOUT, s.GetImageBuffer(out got, 50)); // none queued
            // b1 is queued first, so the first frame lands in p1 and the next, one ID later, in
            // p0; a buffer already queued cannot be queued again.
            Ok(b1.QueueBuffer()); Ok(b0.QueueBuffer());
            Assert.Equal(MV_FG_ERR_CALLORDER, b0.QueueBuffer());
            Ok(s.GetImageBuffer(out got, 1000));
            var i1 = Info(got);
            Assert.Equal(new[] { p1, (IntPtr)101 }, new[] { i1.pBuffer, i1.pPrivate });
            Assert.Equal(Pattern(64, 48, i1.nFrameID), Read(p1, size));
            Ok(s.GetImageBuffer(out got, 1000));
            var i0 = Info(got);
            Assert.Equal(new[] { (ulong)p0, i1.nFrameID + 1 }, new[] { (ulong)i0.pBuffer, i0.nFrameID });
            Ok(got.QueueBuffer()); Ok(s.StopAcquisition());

            var stale = new CBuffer(b0.GetHandle());
            // Revoke hands back the memory pointer and private value, so the memory can be freed
            // only after both buffers are revoked.
            Ok(s.RevokeBuffer(b0, ref pb, ref pp));
            Assert.Equal(new[] { p0, (IntPtr)100 }, new[] { pb, pp });
            // The stale wrapper points at the revoked buffer's handle, so it is no longer a valid
            // buffer.
            Assert.Equal(MV_FG_ERR_INVALID_BUFFER, s.RevokeBuffer(stale, ref pb, ref pp));
            Ok(s.RevokeBuffer(b1, ref pb, ref pp));
            CSystem.MV_MEM_Free(p0); CSystem.MV_MEM_Free(p1);
        }
    }

    [Fact]
    public void GrabsIntoBufferGroups()
    {
        using (var rig = new Rig("CXP0", "CXP0-CAM0"))
        {
            var s = rig.S; CMultiBuffer g1, g2, m; CBuffer one; var i = new MV_FG_BUFFER_INFO();
            // Each group holds two buffers allocated by the stream, and queueing a group queues
            // both.
            Ok(s.AllocAndAnnounceBuffer(2, out g1)); Ok(s.AllocAndAnnounceBuffer(2, out g2));
            g1.QueueBuffer(); g2.QueueBuffer();
            Ok(s.StartAcquisition());
            // A fetch of 2 returns the whole group, filled with two consecutive frames, 0 and 1,
            // laid end to end.
            Ok(s.GetImageBuffer(2, out m, 1000));
            Assert.Same(g1, m);
            Assert.Equal(Pattern(64, 48, 0).Concat(Pattern(64, 48, 1)), m.GetByte());
            m.QueueBuffer();
            Ok(s.GetImageBuffer(2, out m, 1000));
            Assert.Same(g2, m);
            // g1 was queued again at the previous step, so a single fetch now returns one buffer
            // from g1.
            Ok(s.GetImageBuffer(out one, 1000));
            Assert.True(g1.Contains(one));
            // Stopping revokes the allocated groups, so their buffers become invalid and the
            // groups forget them; a second stop is out of order.
            Ok(s.StopAcquisition()); // revokes the groups
            Assert.Equal(MV_FG_ERR_INVALID_BUFFER, one.GetBufferInfo(ref i));
            Assert.False(g1.Contains(one)); // and forgets them
            Assert.Equal(MV_FG_ERR_CALLORDER, s.StopAcquisition());

            // A group too large for one array is refused, not wrapped; a failed revoke is reported.
            Assert.Equal(MV_FG_ERR_RESOURCE_EXHAUSTED, new CMultiBuffer { PayloadSize = 0x40000000, BufferCount = 4 }.Init());
            Ok(s.AllocAndAnnounceBuffer(2, out g1));
            // With the stream closed first, revoking the group fails; the stream is then reopened
            // so that Rig.Dispose closes a live one.
            Ok(s.CloseStream());
            Assert.Equal(MV_FG_ERR_INVALID_HANDLE, s.RevokeBuffer(g1));
            Ok(rig.Dev.OpenStream(0, out rig.S));
        }
    }

    [Fact]
    public void GroupFetchQueuesBackForeignAndMixedBuffers()
    {
        using (var rig = new Rig("CXP0", "CXP0-CAM0"))
        {
            var s = rig.S; uint size = 0; CMultiBuffer g1, g2, m; CBuffer x; IntPtr pb = IntPtr.Zero, pp = IntPtr.Zero;
            Ok(s.GetPayloadSize(ref size));
            IntPtr px = CSystem.MV_MEM_Alloc(size, 64);
            Ok(s.AnnounceBuffer(px, size, IntPtr.Zero, out x));
            Ok(s.AllocAndAnnounceBuffer(2, out g1)); Ok(s.AllocAndAnnounceBuffer(2, out g2));
            x.QueueBuffer(); g1.QueueBuffer(); g2.QueueBuffer();
            Ok(s.StartAcquisition());
            // x is queued first, so the group fetch takes it, finds it in no group and fails; the
            // null m shows no partial group is returned.
            Assert.Equal(CErrorCode.MV_FG_ERR_NOT_AVAILABLE, s.GetImageBuffer(2, out m, 1000)); // x belongs to no group
            Assert.Null(m);
            // Three buffers would span g1 and part of g2, which no single group covers.
            Assert.Equal(MV_FG_ERR_INVALID_VALUE, s.GetImageBuffer(3, out m, 1000)); // g1, g1, g2
            Assert.Null(m);
            // All five buffers come back filled: what the failed fetches took was queued again.
            var seen = new List<IntPtr>(); var ids = new List<ulong>(); CBuffer b;
            // The for-iterator queues each fetched buffer again, so five fetches cycle through all
            // five buffers.
            for (int k = 0; k < 5; k++, Ok(b.QueueBuffer())) { Ok(s.GetImageBuffer(out b, 1000)); seen.Add(b.GetHandle()); ids.Add(Info(b).nFrameID); }
            Assert.Equal(5, seen.Distinct().Count());
            // Frame IDs come out in ascending order, so the buffers taken by the failed fetches
            // were queued again without losing order.
            Assert.Equal(ids.OrderBy(i => i), ids);
            Ok(s.StopAcquisition()); Ok(s.RevokeBuffer(x, ref pb, ref pp));
            CSystem.MV_MEM_Free(px);
        }
    }

    [Fact]
    public void FrameCallbacksRunOnStandInThread()
    {
        using (var rig = new Rig("CXP0", "CXP0-CAM1"))
        {
            var s = rig.S; var ids = new List<ulong>(); var held = new MV_FG_BUFFER_INFO(); var a = held; int me = Thread.CurrentThread.ManagedThreadId; bool onMine = false;
            CStream.ImageDelegate cb = (ref MV_FG_BUFFER_INFO info, IntPtr user) =>
            {
                // Each entry adds the user value to the frame ID, so with user 1000 the frames 0
                // to 4 appear as 1000 to 1004; the last info is kept, and the callback records
                // whether it ran on the test thread.
                lock (ids) { ids.Add(info.nFrameID + (ulong)(long)user); held = info; onMine |= Thread.CurrentThread.ManagedThreadId == me; }
            };
            Func<int> count = () => { lock (ids) return ids.Count; };
            // With only two buffers, reaching five frames shows that in this mode buffers go back
            // to the stream after each callback.
            Ok(s.SetBufferNum(2)); Ok(s.RegisterImageCallBack(cb, (IntPtr)1000)); Ok(s.StartAcquisition());
            Until(() => count() >= 5); // more frames than buffers
            // While a callback is registered, direct fetches are out of order.
            Assert.Equal(MV_FG_ERR_CALLORDER, s.GetFrameBuffer(ref a, 0));
            Ok(s.StopAcquisition());
            Assert.Equal(new ulong[] { 1000, 1001, 1002, 1003, 1004 }, ids.GetRange(0, 5));
            Assert.Equal(0x01080009u, held.enPixelType);
            Assert.False(onMine); // called from the stand-in's thread

            lock (ids) ids.Clear();
            // With false the callback keeps each buffer, so delivery stalls at two frames until
            // the test releases the last buffer it saw.
            Ok(s.RegisterImageCallBack(cb, IntPtr.Zero, false)); // the callee keeps each buffer
            Ok(s.StartAcquisition());
            Until(() => count() >= 2);
            Thread.Sleep(50);
            Assert.Equal(2, count());
            lock (ids) a = held;
            Ok(s.ReleaseFrameBuffer(a));
            Until(() => count() >= 3);
            Ok(s.StopAcquisition());
            // The native side holds the delegate, so it must stay alive until acquisition has
            // stopped.
            GC.KeepAlive(cb);
        }
    }

    [Fact]
    public void EventCallbackReportsEachFrame()
    {
        using (var rig = new Rig("CL0", "CL0-CAM0"))
        {
            var events = new List<string>(); var onCamera = new CCallback(rig.Dev);
            CCallback.EventDelegate cb = (ref MV_FG_EVENT_INFO ev, IntPtr user) =>
            {
                // Each entry is event name, event ID, the 8-byte value at pEventData, and the user
                // value.
                lock (events) events.Add(ev.EventName + ev.nEventID + ":" + Marshal.ReadInt64(ev.pEventData) + ":" + user);
            };
            // An unknown event name is refused when registering.
            Assert.Equal(MV_FG_ERR_INVALID_PARAMETER, onCamera.RegisterEventCallBack("NoSuchEvent", cb, IntPtr.Zero));
            Ok(onCamera.RegisterEventCallBack("FrameEnd", cb, (IntPtr)5));
            Ok(rig.S.StartAcquisition());
            Until(() => { lock (events) return events.Count >= 2; });
            Ok(rig.S.StopAcquisition());
            // Each FrameEnd event has ID 2 and carries the frame number, 0 and then 1, along with
            // the user value 5.
            Assert.Equal(new[] { "FrameEnd2:0:5", "FrameEnd2:1:5" }, events.GetRange(0, 2));
            GC.KeepAlive(cb);
        }
    }

    [Fact]
    public void ExceptionCallbackWhenCardClosesUnderOpenCamera()
    {
        using (var rig = new Rig("CL0", "CL0-CAM0"))
        {
            var got = new List<MV_FG_EXCEPTION_TYPE>();
            CCallback.ExceptionDelegate cb = (type, user) => { lock (got) got.Add(type); };
            Ok(new CCallback(rig.Dev).RegisterExceptionCallBack(cb, IntPtr.Zero));
            Ok(rig.S.StartAcquisition());
            // Closing the card under an open, acquiring camera reports exactly one
            // device-disconnect exception and leaves the stream and device handles dead.
            Ok(rig.Card.CloseInterface());
            Until(() => { lock (got) return got.Count == 1; });
            Assert.Equal(MV_FG_EXCEPTION_TYPE.MV_FG_EXCEPTION_DEV_DISCONNECT, got[0]);
            Assert.Equal(MV_FG_ERR_INVALID_HANDLE, rig.S.StopAcquisition());
            Assert.Equal(MV_FG_ERR_INVALID_HANDLE, rig.Dev.CloseDevice());
            GC.KeepAlive(cb);
        }
    }

    [Fact]
    public void ByteToStructReadsLayoutAndRejectsShortInput()
    {
        var bytes = new byte[Marshal.SizeOf(typeof(MV_FG_INTERFACE_INFO))];
        // Byte 0 holds the layer type and the ID string starts at offset 4, matching the struct's
        // layout.
        bytes[0] = 8;
        System.Text.Encoding.ASCII.GetBytes("CXP0").CopyTo(bytes, 4);
        var info = (MV_FG_INTERFACE_INFO)CAdditional.ByteToStruct(bytes, typeof(MV_FG_INTERFACE_INFO));
        Assert.Equal("8:CXP0", info.nTLayerType + ":" + info.chInterfaceID);
        // An array one byte short of the struct size yields null instead of a partial struct.
        Assert.Null(CAdditional.ByteToStruct(new byte[bytes.Length - 1], typeof(MV_FG_INTERFACE_INFO)));
    }
}
