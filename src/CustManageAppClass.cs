/*
 * Declares a creatable COM coclass that raises events through the source interface named in
 * ComSourceInterfaces. Both methods are extern InternalCall stubs with no managed body, so each
 * call goes through COM interop by its dispatch ID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ComUtilitiesLib
{
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("AD6E5643-7B0C-46AA-95AD-9773FF2A857A")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("ComUtilitiesLib._ICustManageAppEvents\0\0")]
    public class CustManageAppClass : ICustManageApp, CustManageApp, _ICustManageAppEvents_Event
    {
        /// <summary>
        /// data crosses as a VARIANT, per UnmanagedType.Struct, and its length travels separately
        /// in dataLength.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void DownloadCompleteCustomApp([In][MarshalAs(UnmanagedType.BStr)] string sURL,
                                                      [In][MarshalAs(UnmanagedType.BStr)] string sMime,
                                                      [In][MarshalAs(UnmanagedType.Struct)] ref object data,
                                                      [In] int dataLength);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void DownloadAbortCustomApp([In] int InetErrorCode);
    }
}
