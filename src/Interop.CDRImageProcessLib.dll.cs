/*
 * Gives managed code access to a native COM image-processing component. A caller creates
 * CDRImageProcessorClass, or uses `new CDRImageProcessor()`, which the CoClass attribute turns
 * into that class, and passes an image object to each operation; the runtime forwards the call to
 * the native server, where the work is done. Every call goes through the ICDRImageProcessor dual
 * interface, whose declaration order and DispIds 1–20 have to match the native type library.
 * REVEALER_PARAMS carries Revealer's settings by value. The event types connect to the
 * _ICDRImageProcessorEvents connection point, but that interface declares no events, so the
 * provider only finds the connection point and keeps an empty list of sinks.
 */
namespace CDRImageProcessLib
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// Because of ComImport and this Guid, constructing the class asks COM to create the object
    /// with this CLSID, so the native server must be registered or construction throws a
    /// COMException. ComSourceInterfaces names the outgoing event interface; the string is a list
    /// that ends with a double null.
    /// </summary>
    [ComImport, Guid("1B40C879-0A57-40A3-B834-670B7B9DE3C5"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("CDRImageProcessLib._ICDRImageProcessorEvents\0\0")]
    public class CDRImageProcessorClass : ICDRImageProcessor, CDRImageProcessor, _ICDRImageProcessorEvents_Event
    {
        /// <summary>
        /// Each extern method here has no managed body: the runtime sends the call to the COM
        /// object by DispId or vtable slot. The image argument is marshaled as IDispatch, so it
        /// must be an object that can be exposed that way. A void return means the only visible
        /// effect of these operations is on the image object passed in.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        public virtual extern void Invert([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        public virtual extern void SpotRemover([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        public virtual extern void Sharpen([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)]
        public virtual extern void Equalize([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)]
        public virtual extern void Emboss([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        /// <summary>
        /// REVEALER_PARAMS is passed by value, so the native code gets a copy of its eleven ints,
        /// and any change it makes is not seen by the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)]
        public virtual extern void Revealer([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage, [ComAliasName("CDRImageProcessLib.REVEALER_PARAMS")] REVEALER_PARAMS revealerData);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)]
        public virtual extern void FlipLeftRight([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8)]
        public virtual extern void FlipUpDown([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(9)]
        public virtual extern void Rotate180([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(10)]
        public virtual extern void MaxContrast([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(11)]
        public virtual extern void Rotate90([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(12)]
        public virtual extern void Rotate270([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        /// <summary>
        /// Returns a bool from the native side. pImageListOut receives a new IDispatch object, and
        /// xmlResults is an in/out BSTR, so the caller's string is sent in and then replaced by
        /// whatever the native code writes back.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(13)]
        public virtual extern bool ProcessusMaximus([In, MarshalAs(UnmanagedType.IDispatch)] object pCDRImage, [MarshalAs(UnmanagedType.IDispatch)] out object pImageListOut, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string xmlResults);
        /// <summary>
        /// Takes the same image argument as ProcessusMaximus and returns a bool, so a caller can
        /// check it before calling ProcessusMaximus or ProcessusMaximusMapping.
        /// </summary>
        [DispId(14), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool IsProcessusMaximusAvailable([In, MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        /// <summary>
        /// Takes two images, the processed one and the original. mapName is an in/out BSTR, so the
        /// value the caller passes in can come back changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(15)]
        public virtual extern bool ProcessusMaximusMapping([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage, [MarshalAs(UnmanagedType.IDispatch)] object pCDRImageOriginal, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string mapName);
        /// <summary>
        /// The native BSTR result is converted to a managed string and the native copy is freed by
        /// the marshaler.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(16)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetMaximusMetadata([In, MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        /// <summary>
        /// The metadata string is passed in only and sent as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(17)]
        public virtual extern void SetMaximusMetadata([In, MarshalAs(UnmanagedType.IDispatch)] object pCDRImage, [In, MarshalAs(UnmanagedType.BStr)] string strMetaData);
        /// <summary>
        /// newWidth and newHeight are passed as 32-bit signed ints with no check on the managed
        /// side, so zero or negative sizes reach the native code unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(18)]
        public virtual extern void Stretch([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage, int newWidth, int newHeight);
        /// <summary>
        /// strKey is passed in only, as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(19)]
        public virtual extern void SignMaximusImage([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage, [MarshalAs(UnmanagedType.BStr)] string strKey);
        /// <summary>
        /// Returns a double directly, so no marshaling attribute is needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(20)]
        public virtual extern double ComputeExposure([In, MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
    }

    /// <summary>
    /// Shares its GUID with ICDRImageProcessor. The CoClass attribute is what lets C# compile `new
    /// CDRImageProcessor()` into the creation of CDRImageProcessorClass.
    /// </summary>
    [ComImport, Guid("265006A2-6EA9-468C-A6CC-14EED20F438D"), CoClass(typeof(CDRImageProcessorClass))]
    public interface CDRImageProcessor : ICDRImageProcessor, _ICDRImageProcessorEvents_Event
    {
    }

    /// <summary>
    /// FDual means callers can use either the vtable or IDispatch. For a ComImport interface the
    /// vtable slots follow declaration order, so reordering, inserting or removing members here
    /// would send calls to the wrong native methods.
    /// </summary>
    [ComImport, Guid("265006A2-6EA9-468C-A6CC-14EED20F438D"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface ICDRImageProcessor
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        void Invert([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        void SpotRemover([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        void Sharpen([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)]
        void Equalize([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)]
        void Emboss([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)]
        void Revealer([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage, [ComAliasName("CDRImageProcessLib.REVEALER_PARAMS")] REVEALER_PARAMS revealerData);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)]
        void FlipLeftRight([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8)]
        void FlipUpDown([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(9)]
        void Rotate180([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(10)]
        void MaxContrast([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(11)]
        void Rotate90([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(12)]
        void Rotate270([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(13)]
        bool ProcessusMaximus([In, MarshalAs(UnmanagedType.IDispatch)] object pCDRImage, [MarshalAs(UnmanagedType.IDispatch)] out object pImageListOut, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string xmlResults);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(14)]
        bool IsProcessusMaximusAvailable([In, MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(15)]
        bool ProcessusMaximusMapping([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage, [MarshalAs(UnmanagedType.IDispatch)] object pCDRImageOriginal, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string mapName);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(16)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetMaximusMetadata([In, MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(17)]
        void SetMaximusMetadata([In, MarshalAs(UnmanagedType.IDispatch)] object pCDRImage, [In, MarshalAs(UnmanagedType.BStr)] string strMetaData);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(18)]
        void Stretch([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage, int newWidth, int newHeight);
        [DispId(19), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SignMaximusImage([MarshalAs(UnmanagedType.IDispatch)] object pCDRImage, [MarshalAs(UnmanagedType.BStr)] string strKey);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(20)]
        double ComputeExposure([In, MarshalAs(UnmanagedType.IDispatch)] object pCDRImage);
    }

    /// <summary>
    /// With Sequential layout and Pack=4, this becomes eleven consecutive 4-byte ints, 44 bytes in
    /// all, in declaration order. Native code reads fields by offset, so renaming a field is
    /// harmless but reordering or removing one, including the reserved ones, shifts every later
    /// offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct REVEALER_PARAMS
    {
        public int image1_cursor1;
        public int image1_cursor2;
        public int image1_weight;
        public int image2_cursor1;
        public int image2_cursor2;
        public int image2_weight;
        public int orig_weight;
        public int additional_scan_pairs;
        public int apply_spot_remover;
        public int reserved1;
        public int reserved2;
    }

    /// <summary>
    /// Has the same field order and the same 44-byte, eleven-int layout as REVEALER_PARAMS, so the
    /// two structs describe identical native memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct __MIDL_ICDRImageProcessor_0001
    {
        public int image1_cursor1;
        public int image1_cursor2;
        public int image1_weight;
        public int image2_cursor1;
        public int image2_cursor2;
        public int image2_weight;
        public int orig_weight;
        public int additional_scan_pairs;
        public int apply_spot_remover;
        public int reserved1;
        public int reserved2;
    }

    /// <summary>
    /// An IDispatch-only outgoing interface that declares no members, so a sink built on it has no
    /// event methods to receive.
    /// </summary>
    [ComImport, Guid("984E04F8-126F-44A7-93D5-B3C3B8E59A8F"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ICDRImageProcessorEvents
    {
    }

    /// <summary>
    /// ComEventInterface links this interface to the provider class that handles subscriptions, and
    /// ComVisible(false) keeps it hidden from COM. Because it has no events, it declares no add or
    /// remove accessors.
    /// </summary>
    [ComEventInterface(typeof(_ICDRImageProcessorEvents), typeof(_ICDRImageProcessorEvents_EventProvider)), ComVisible(false)]
    public interface _ICDRImageProcessorEvents_Event
    {
    }

    /// <summary>
    /// Sink object that would be registered with the connection point; it implements the empty
    /// event interface, so it handles no calls.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class _ICDRImageProcessorEvents_SinkHelper : _ICDRImageProcessorEvents
    {
        /// <summary>
        /// Holds the cookie returned when the sink is advised on a connection point; it is needed
        /// to unadvise that sink later.
        /// </summary>
        public int m_dwCookie;

        internal _ICDRImageProcessorEvents_SinkHelper()
        {
            // Zero marks a sink that has not been advised yet.
            this.m_dwCookie = 0;
        }
    }

    /// <summary>
    /// Wraps the COM object's connection-point container so that subscriptions can be attached to
    /// the _ICDRImageProcessorEvents source.
    /// </summary>
    internal sealed class _ICDRImageProcessorEvents_EventProvider : _ICDRImageProcessorEvents_Event, IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;

        public _ICDRImageProcessorEvents_EventProvider(object container)
        {
            // The cast throws InvalidCastException when the COM object does not implement
            // IConnectionPointContainer.
            this.m_ConnectionPointContainer = (IConnectionPointContainer) container;
        }

        /// <summary>
        /// Only suppresses finalization. It does not unadvise any sink or release the connection
        /// point or the container.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finds the connection point for the event interface and creates the sink list. It has to
        /// run before the connection point or the list is used, because both stay null until it
        /// does.
        /// </summary>
        private void Init()
        {
            IConnectionPoint point;
            // The IID comes from the Guid attribute on _ICDRImageProcessorEvents, so it matches
            // the outgoing interface the native object exposes.
            Guid eventsIid = typeof(_ICDRImageProcessorEvents).GUID;
            // Through the ComTypes interface, a failing HRESULT, for example when the container
            // has no connection point for this IID, is thrown as an exception.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref eventsIid, out point);
            this.m_ConnectionPoint = point;
            this.m_aEventSinkHelpers = new ArrayList();
        }
    }
}
