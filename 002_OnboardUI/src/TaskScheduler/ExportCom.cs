using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    #region interfaces for TaskCollection interop

    /// <summary>
    /// An embedded COM type; the GUID and dispatch IDs must match the Task Scheduler interfaces.
    /// </summary>
    [TypeIdentifier]
    [Guid("86627EB4-42A7-41E4-A4D9-AC33A72F2D52")]
    [ComImport]
    [DefaultMember("Item")]
    public interface IRegisteredTaskCollection : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard enumerator member; the custom marshaler wraps the COM
        /// enumerator as an IEnumerator.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// A registered task; its default member is Path.
    /// </summary>
    [TypeIdentifier]
    [Guid("9C86F320-DEE3-4DD1-B972-A303F26B061E")]
    [ComImport]
    [DefaultMember("Path")]
    public interface IRegisteredTask
    {
        [DispId(0)]
        string Path
        {
            // Strings come back as BSTRs.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            
            get;
        }
        [DispId(1)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
    #endregion

    #region interfaces for Actions interop
    /// <summary>
    /// A task's actions; Create adds one of the type given.
    /// </summary>
    [TypeIdentifier]
    [Guid("02820E19-7B98-4ED2-B2E8-FDCCCEFF619B")]
    [ComImport]
    [DefaultMember("Item")]
    public interface IActionCollection : IEnumerable
    {
        /// <summary>
        /// The returned action must be cast to IExecAction to set Path and Arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IAction Create([In] _TASK_ACTION_TYPE Type);
    }

    /// <summary>
    /// An action that runs a program.
    /// </summary>
    [TypeIdentifier]
    [Guid("4C3D624D-FD6B-49A3-B9B7-09CB3CD3F047")]
    [ComImport]
    public interface IExecAction : IAction
    {
        [DispId(10)]
        string Path
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(10)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(10)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// The command-line arguments passed to the program.
        /// </summary>
        [DispId(11)]
        string Arguments
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(11)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(11)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
    #endregion
}
