// Stand-in for the native CDRImageProcessLib server's class factory: Register() makes the server's
// class known to the COM runtime's class registry (libole32.so, from ole32.c), as a COM server does.
namespace Stubs
{
    using System;
    using System.Runtime.InteropServices;
    using CDRImageProcessLib;

    [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IClassFactory
    {
        [PreserveSig]
        int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);
        [PreserveSig]
        int LockServer(bool fLock);
    }

    [ClassInterface(ClassInterfaceType.None)]
    public class ImageProcessorFactory : IClassFactory
    {
        private const uint CLSCTX_INPROC_SERVER = 1;
        private const uint REGCLS_MULTIPLEUSE = 1;

        [DllImport("ole32.dll")]
        private static extern int CoRegisterClassObject([MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnk, uint dwClsContext, uint flags, out uint lpdwRegister);

        public static void Register()
        {
            uint cookie;
            Marshal.ThrowExceptionForHR(CoRegisterClassObject(typeof(CDRImageProcessorClass).GUID, new ImageProcessorFactory(), CLSCTX_INPROC_SERVER, REGCLS_MULTIPLEUSE, out cookie));
        }

        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(new ImageProcessor());
            try
            {
                return Marshal.QueryInterface(unknown, ref riid, out ppvObject);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        public int LockServer(bool fLock)
        {
            return 0;
        }
    }
}
