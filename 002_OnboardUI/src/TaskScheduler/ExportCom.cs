/*
 * Declares the Windows Task Scheduler 2.0 COM interfaces and enums as embedded, type-equivalent
 * interop types, so no separate interop assembly is needed at run time. A caller connects an
 * ITaskService, gets an ITaskFolder, and calls NewTask to get an ITaskDefinition. It then fills
 * RegistrationInfo and Settings, creates a trigger and an action through their collections, casts
 * them to IWeeklyTrigger and IExecAction, and registers the definition in the folder. The folder
 * can also list, fetch and delete registered tasks. Every interface here is dual, so the order of
 * its members fixes the vtable slot that each call uses.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    #region interfaces for TaskCollection interop

    /// <summary>
    /// The registered tasks that ITaskFolder.GetTasks returns; its default member is Item, and
    /// foreach works through GetEnumerator. TypeIdentifier together with ComImport and this Guid
    /// makes the type equivalent to the type library's interface with the same IID.
    /// </summary>
    [TypeIdentifier]
    [Guid("86627EB4-42A7-41E4-A4D9-AC33A72F2D52")]
    [ComImport]
    [DefaultMember("Item")]
    public interface IRegisteredTaskCollection : IEnumerable
    {
        /// <summary>
        /// The number of tasks in the collection; valid indexes run from 1 to Count, because Task
        /// Scheduler collections count from 1.
        /// </summary>
        [DispId(1)]
        int Count
        {
            // InternalCall means the runtime supplies the body as a COM call, so these accessors
            // have no managed implementation.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }

        /// <summary>
        /// DispId 0 marks Item as the default member. The index is marshalled as a VARIANT, so a
        /// boxed int works.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IRegisteredTask Item([In] [MarshalAs(UnmanagedType.Struct)] object index);

        /// <summary>
        /// DispId -4 is the standard new-enum ID. The custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator, and its assembly-qualified type name must resolve in the
        /// running framework.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// A registered task as a folder lists it; its Name can be passed to ITaskFolder.DeleteTask.
    /// </summary>
    [TypeIdentifier]
    [Guid("9C86F320-DEE3-4DD1-B972-A303F26B061E")]
    [ComImport]
    [DefaultMember("Path")]
    public interface IRegisteredTask
    {
        /// <summary>
        /// The task's own name, without its folder.
        /// </summary>
        [DispId(1)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        /// <summary>
        /// The full path from the root, such as \Folder\Task; DispId 0 makes it the default member.
        /// </summary>
        [DispId(0)]
        string Path
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            
            get;
        }
    }
    #endregion

    #region interfaces for TaskService interop

    /// <summary>
    /// The Task Scheduler object; WindowsScheduler creates it from its CLSID and calls it through ITaskService.
    /// </summary>
    [TypeIdentifier]
    [Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85")]
    [ComImport]
    public interface TaskScheduler : ITaskService
    {
    }

    /// <summary>
    /// The Task Scheduler service: Connect comes before any other call.
    /// </summary>
    [TypeIdentifier]
    [Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85")]
    [ComImport]
    public interface ITaskService
    {
        /// <summary>
        /// GetFolder, GetRunningTasks, NewTask and Connect keep the native order, so each maps to
        /// the right vtable slot, and moving or inserting a member would shift every later call.
        /// The root folder's path is \, and a path to a folder that does not exist makes the call
        /// throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskFolder GetFolder([In] [MarshalAs(UnmanagedType.BStr)] string path);

        /// <summary>
        /// Passing flags as 1 (TASK_ENUM_HIDDEN) also returns hidden tasks; 0 leaves them out.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IRunningTaskCollection GetRunningTasks([In] int flags);

        /// <summary>
        /// flags is reserved and must be 0. The returned definition stays unregistered until a
        /// folder's RegisterTaskDefinition takes it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskDefinition NewTask([In] uint flags);

        /// <summary>
        /// Each argument is a VARIANT. Passing null for all four sends VT_EMPTY, which connects to
        /// the local computer as the current user.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void Connect([In] [MarshalAs(UnmanagedType.Struct)] object serverName, [In] [MarshalAs(UnmanagedType.Struct)] object user, [In] [MarshalAs(UnmanagedType.Struct)] object domain, [In] [MarshalAs(UnmanagedType.Struct)] object password);
    }

    /// <summary>
    /// A folder of registered tasks; its default member is Path.
    /// </summary>
    [TypeIdentifier]
    [Guid("8CFAC062-A080-4C15-9A88-AA7C2AF80DFC")]
    [ComImport]
    [DefaultMember("Path")]
    public interface ITaskFolder
    {
        [DispId(1)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(0)]
        string Path
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Returns a subfolder by path; a missing folder surfaces as an exception from the COM
        /// call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskFolder GetFolder([In] [MarshalAs(UnmanagedType.BStr)] string path);

        /// <summary>
        /// flags is reserved and must be 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskFolderCollection GetFolders([In] int flags);

        /// <summary>
        /// sddl is a VARIANT security descriptor in SDDL form, and null lets the new folder inherit
        /// its parent's security. Creating a name that already exists fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskFolder CreateFolder([In] [MarshalAs(UnmanagedType.BStr)] string subFolderName, [In] [MarshalAs(UnmanagedType.Struct)] object sddl);

        /// <summary>
        /// flags is reserved and must be 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        void DeleteFolder([In] [MarshalAs(UnmanagedType.BStr)] string subFolderName, [In] int flags);

        /// <summary>
        /// Fetches one task in this folder by its name; an unknown name throws instead of returning
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IRegisteredTask GetTask([In] [MarshalAs(UnmanagedType.BStr)] string path);

        /// <summary>
        /// Passing flags as 1 (TASK_ENUM_HIDDEN) includes tasks whose settings have Hidden set; 0
        /// skips them.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IRegisteredTaskCollection GetTasks([In] int flags);

        /// <summary>
        /// name is the task's name within this folder; flags is reserved and must be 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        void DeleteTask([In] [MarshalAs(UnmanagedType.BStr)] string name, [In] int flags);

        /// <summary>
        /// Registers a task from its XML text. flags takes _TASK_CREATION values cast to int, and
        /// logonType decides which credentials run the task.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IRegisteredTask RegisterTask([In] [MarshalAs(UnmanagedType.BStr)] string path, [In] [MarshalAs(UnmanagedType.BStr)] string xmlText, [In] int flags, [In] [MarshalAs(UnmanagedType.Struct)] object userId, [In] [MarshalAs(UnmanagedType.Struct)] object password, [In] _TASK_LOGON_TYPE logonType, [In] [MarshalAs(UnmanagedType.Struct)] object sddl);

        /// <summary>
        /// Registers the built definition under path. TASK_CREATE_OR_UPDATE, value 6, is
        /// TASK_CREATE (2) plus TASK_UPDATE (4), so an existing task at that path is replaced
        /// instead of the call failing. With TASK_LOGON_INTERACTIVE_TOKEN, the password may be
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IRegisteredTask RegisterTaskDefinition([In] [MarshalAs(UnmanagedType.BStr)] string path, [In] [MarshalAs(UnmanagedType.Interface)] ITaskDefinition definition, [In] int flags, [In] [MarshalAs(UnmanagedType.Struct)] object userId, [In] [MarshalAs(UnmanagedType.Struct)] object password, [In] _TASK_LOGON_TYPE logonType, [In] [MarshalAs(UnmanagedType.Struct)] object sddl);
    }

    /// <summary>
    /// The subfolders of a task folder.
    /// </summary>
    [TypeIdentifier]
    [Guid("79184A66-8664-423F-97F1-637356A5D812")]
    [ComImport]
    [DefaultMember("Item")]
    public interface ITaskFolderCollection : IEnumerable
    {
        /// <summary>
        /// The number of subfolders that GetFolders returned; Item counts from 1 up to this value.
        /// </summary>
        [DispId(1)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }

        /// <summary>
        /// The index is a VARIANT, so a boxed int from 1 to Count selects a subfolder.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskFolder Item([In] [MarshalAs(UnmanagedType.Struct)] object index);

        /// <summary>
        /// Uses the same new-enum marshalling as IRegisteredTaskCollection, so foreach yields the
        /// folder objects.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// The running instances of tasks; only ITaskService.GetRunningTasks returns it.
    /// </summary>
    [TypeIdentifier]
    [Guid("6A67614B-6828-4FEC-AA54-6D52E8F1F2DB")]
    [ComImport]
    public interface IRunningTaskCollection
    {
    }
    #endregion

    #region interfaces for TaskDefinition interop

    /// <summary>
    /// A task to register: its registration data, triggers, settings and actions.
    /// </summary>
    [TypeIdentifier]
    [Guid("F5BC8FC5-536D-4F77-B852-FBC1356FDEB6")]
    [ComImport]
    public interface ITaskDefinition
    {
        /// <summary>
        /// Each property is a get and put pair whose getter slot comes right before its setter
        /// slot, matching the native get_ and put_ order. A new definition already holds a
        /// RegistrationInfo object, so its fields can be set directly.
        /// </summary>
        [DispId(1)]
        IRegistrationInfo RegistrationInfo
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Triggers starts empty on a new definition, so a task with no triggers only runs when
        /// started by hand.
        /// </summary>
        [DispId(2)]
        ITriggerCollection Triggers
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// A new definition carries default settings, which can be edited in place through this
        /// getter.
        /// </summary>
        [DispId(7)]
        ITaskSettings Settings
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Free text stored with the task for the caller's own use; the Task Scheduler service
        /// ignores it.
        /// </summary>
        [DispId(11)]
        string Data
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

        /// <summary>
        /// The account the task runs under. IPrincipal declares no members here, so the value can
        /// only be read and passed back.
        /// </summary>
        [DispId(12)]
        IPrincipal Principal
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Actions starts empty, and a task cannot be registered without at least one action.
        /// </summary>
        [DispId(13)]
        IActionCollection Actions
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(13)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(13)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
    }

    /// <summary>
    /// Who made the task, when, and what it is for.
    /// </summary>
    [TypeIdentifier]
    [Guid("416D8B73-CB41-4EA1-805C-9BE9A5AC4A74")]
    [ComImport]
    public interface IRegistrationInfo
    {
        /// <summary>
        /// Description and Author are free text stored in the task's registration data.
        /// </summary>
        [DispId(1)]
        string Description
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(2)]
        string Author
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Version is stored exactly as given, as a string.
        /// </summary>
        [DispId(4)]
        string Version
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Date is a string in ISO 8601 date-time form, with a T between the date and the time.
        /// </summary>
        [DispId(5)]
        string Date
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    /// <summary>
    /// How the Task Scheduler runs the task.
    /// </summary>
    [TypeIdentifier]
    [Guid("8FD4711D-2D02-4C8C-87E3-EFF699DE127E")]
    [ComImport]
    public interface ITaskSettings
    {
        /// <summary>
        /// Lets the task be started by hand or on request, outside its triggers.
        /// </summary>
        [DispId(3)]
        bool AllowDemandStart
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [param: In]
            set;
        }

        /// <summary>
        /// RestartInterval and RestartCount work as a pair: after a failure, the task is retried up
        /// to RestartCount times, RestartInterval apart, with the interval given as an ISO 8601
        /// duration such as PT5M for five minutes.
        /// </summary>
        [DispId(4)]
        string RestartInterval
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Zero means a failed run is not retried.
        /// </summary>
        [DispId(5)]
        int RestartCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            [param: In]
            set;
        }

        /// <summary>
        /// Decides what happens when a trigger fires while an instance is still running. The enum
        /// names no values, so a value is set by casting an int; 2 ignores the new instance.
        /// </summary>
        [DispId(6)]
        _TASK_INSTANCES_POLICY MultipleInstances
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            [param: In]
            set;
        }

        /// <summary>
        /// StopIfGoingOnBatteries and DisallowStartIfOnBatteries are both true in a new definition.
        /// On a laptop running on battery, the task therefore neither starts nor keeps running
        /// unless both are set to false.
        /// </summary>
        [DispId(7)]
        bool StopIfGoingOnBatteries
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            [param: In]
            set;
        }

        [DispId(8)]
        bool DisallowStartIfOnBatteries
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(8)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(8)]
            [param: In]
            set;
        }

        /// <summary>
        /// Lets the service force the process to end when the task must stop, such as after
        /// ExecutionTimeLimit.
        /// </summary>
        [DispId(9)]
        bool AllowHardTerminate
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(9)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(9)]
            [param: In]
            set;
        }

        /// <summary>
        /// Runs a missed start as soon as possible afterwards, such as when the computer was off at
        /// the trigger time.
        /// </summary>
        [DispId(10)]
        bool StartWhenAvailable
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(10)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(10)]
            [param: In]
            set;
        }

        /// <summary>
        /// The settings as one XML fragment; setting it replaces all of them together.
        /// </summary>
        [DispId(11)]
        string XmlText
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

        /// <summary>
        /// Holds the task back until a network connection is present.
        /// </summary>
        [DispId(12)]
        bool RunOnlyIfNetworkAvailable
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12)]
            [param: In]
            set;
        }

        /// <summary>
        /// An ISO 8601 duration after which a running task is stopped; PT0S means no limit.
        /// </summary>
        [DispId(13)]
        string ExecutionTimeLimit
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(13)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(13)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// When false, the task stays registered but its triggers no longer start it.
        /// </summary>
        [DispId(14)]
        bool Enabled
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(14)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(14)]
            [param: In]
            set;
        }

        /// <summary>
        /// Removes the task this long after it expires, as an ISO 8601 duration. A task expires
        /// only once its triggers have an EndBoundary that has passed, and an empty string keeps
        /// the task.
        /// </summary>
        [DispId(15)]
        string DeleteExpiredTaskAfter
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(15)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(15)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Ranges from 0 to 10, where a lower number means a higher priority, and a new definition
        /// uses 7. The TaskPriority values 0, 1, 2, 4, 7 and 9 all lie in this range, with
        /// NormalPriority at 4.
        /// </summary>
        [DispId(16)]
        int Priority
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(16)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(16)]
            [param: In]
            set;
        }

        /// <summary>
        /// Sets which Task Scheduler version the task must stay compatible with; like
        /// MultipleInstances, its enum is filled by casting an int.
        /// </summary>
        [DispId(17)]
        _TASK_COMPATIBILITY Compatibility
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(17)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(17)]
            [param: In]
            set;
        }

        /// <summary>
        /// Hidden tasks are left out of ITaskFolder.GetTasks unless flags is 1 (TASK_ENUM_HIDDEN).
        /// </summary>
        [DispId(18)]
        bool Hidden
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(18)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(18)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// The account the task runs under; only ITaskDefinition.Principal returns it.
    /// </summary>
    [TypeIdentifier]
    [Guid("D98D51E5-C9B4-496A-A9C1-18980261CF0F")]
    [ComImport]
    public interface IPrincipal
    {
    }
    #endregion

    #region interfaces for Triggers interop

    /// <summary>
    /// A task's triggers; Create adds one of the type given.
    /// </summary>
    [TypeIdentifier]
    [Guid("85DF5081-1B24-4F32-878A-D9D14DF4CB77")]
    [ComImport]
    [DefaultMember("Item")]
    public interface ITriggerCollection : IEnumerable
    {
        /// <summary>
        /// The number of triggers on the definition.
        /// </summary>
        [DispId(1)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }

        /// <summary>
        /// The index counts from 1, so Item(1) is the first trigger and Item(0) fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITrigger Item([In] int index);

        /// <summary>
        /// Enumerates the triggers through the same new-enum marshalling as the other collections.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// Only TASK_TRIGGER_WEEKLY is declared, so the result is cast to IWeeklyTrigger. The new
        /// trigger is already attached to the definition when it is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITrigger Create([In] _TASK_TRIGGER_TYPE2 type);
    }

    /// <summary>
    /// A trigger; the returned object must be cast to the interface of its type.
    /// </summary>
    [TypeIdentifier]
    [Guid("09941815-EA89-4B5B-89E0-2A773801FAC3")]
    [ComImport]
    public interface ITrigger
    {
    }

    /// <summary>
    /// A trigger that fires on the given days of the week.
    /// </summary>
    [TypeIdentifier]
    [Guid("5038FC98-82FF-436D-8728-A512A57C9DC1")]
    [ComImport]
    public interface IWeeklyTrigger : ITrigger
    {
        /// <summary>
        /// The ITrigger members are declared again here, in ITrigger's order, because a COM import
        /// interface takes its slots only from its own declarations. Type reads back 3 for a weekly
        /// trigger.
        /// </summary>
        [DispId(1)]
        _TASK_TRIGGER_TYPE2 Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }

        /// <summary>
        /// An optional label for this trigger.
        /// </summary>
        [DispId(2)]
        string Id
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// The pattern for firing again within each activation. Its interface declares no members
        /// here, so it can only be read and passed back.
        /// </summary>
        [DispId(3)]
        IRepetitionPattern Repetition
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Limits how long a run started by this trigger may last, as an ISO 8601 duration.
        /// </summary>
        [DispId(4)]
        string ExecutionTimeLimit
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Required, and it also fixes the time of day for each weekly run; it is written in ISO
        /// 8601 form such as YYYY-MM-DDTHH:MM:SS.
        /// </summary>
        [DispId(5)]
        string StartBoundary
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// When set, ends the trigger, after which DeleteExpiredTaskAfter can remove the task.
        /// </summary>
        [DispId(6)]
        string EndBoundary
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// When false, only this trigger is turned off.
        /// </summary>
        [DispId(7)]
        bool Enabled
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            [param: In]
            set;
        }

        /// <summary>
        /// A bit mask: Sunday 1, Monday 2, Tuesday 4, Wednesday 8, Thursday 16, Friday 32, Saturday
        /// 64. For example, Monday and Friday give 2 | 32 = 34.
        /// </summary>
        [DispId(25)]
        short DaysOfWeek
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(25)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(25)]
            [param: In]
            set;
        }

        /// <summary>
        /// 1 means every week and 2 means every other week.
        /// </summary>
        [DispId(26)]
        short WeeksInterval
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(26)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(26)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// How often a trigger repeats; only ITrigger.Repetition returns it.
    /// </summary>
    [TypeIdentifier]
    [Guid("7FB9ACF1-26BE-400E-85B5-294B9C75DFD6")]
    [ComImport]
    public interface IRepetitionPattern
    {
    }
    #endregion

    #region interfaces for Actions interop
    /// <summary>
    /// The actions of a task definition; Create adds one and returns it, and Item counts from 1.
    /// </summary>
    [TypeIdentifier]
    [Guid("02820E19-7B98-4ED2-B2E8-FDCCCEFF619B")]
    [ComImport]
    [DefaultMember("Item")]
    public interface IActionCollection : IEnumerable
    {
        [DispId(1)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IAction Item([In] int index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// Reads all actions as one XML fragment or replaces them at once.
        /// </summary>
        [DispId(2)]
        string XmlText
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Passing TASK_ACTION_EXEC returns an IAction that is cast to IExecAction; the new action
        /// is already in the collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IAction Create([In] _TASK_ACTION_TYPE Type);
    }

    /// <summary>
    /// An action of a task; the returned object must be cast to the interface of its type.
    /// </summary>
    [TypeIdentifier]
    [Guid("BAE54997-48B1-4CBE-9965-D6BE263EBEA4")]
    [ComImport]
    public interface IAction
    {
    }

    /// <summary>
    /// An action that starts a program. As in IWeeklyTrigger, the IAction members Id and Type come
    /// first, so the native slots line up.
    /// </summary>
    [TypeIdentifier]
    [Guid("4C3D624D-FD6B-49A3-B9B7-09CB3CD3F047")]
    [ComImport]
    public interface IExecAction : IAction
    {
        [DispId(1)]
        string Id
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(2)]
        _TASK_ACTION_TYPE Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            get;
        }

        /// <summary>
        /// The executable to start; its command-line arguments go in Arguments as a single string.
        /// </summary>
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

    #region enums for Task Scheduler interop

    /// <summary>
    /// The kind of an action.
    /// </summary>
    [TypeIdentifier("E34CB9F1-C7F7-424C-BE29-027DCC09363A", "TaskScheduler._TASK_ACTION_TYPE")]
    public enum _TASK_ACTION_TYPE
    {
        /// <summary>
        /// TypeIdentifier with the type library GUID and full name makes these enums equivalent to
        /// the library's own. This value must match the native one because it is passed to COM as
        /// an int.
        /// </summary>
        TASK_ACTION_EXEC = 0
    }

    /// <summary>
    /// The kind of a trigger.
    /// </summary>
    [TypeIdentifier("E34CB9F1-C7F7-424C-BE29-027DCC09363A", "TaskScheduler._TASK_TRIGGER_TYPE2")]
    public enum _TASK_TRIGGER_TYPE2
    {
        /// <summary>
        /// 3 is the native weekly trigger type, which matches IWeeklyTrigger.
        /// </summary>
        TASK_TRIGGER_WEEKLY = 3
    }

    /// <summary>
    /// How RegisterTaskDefinition registers a task.
    /// </summary>
    [TypeIdentifier("E34CB9F1-C7F7-424C-BE29-027DCC09363A", "TaskScheduler._TASK_CREATION")]
    public enum _TASK_CREATION
    {
        /// <summary>
        /// Registers the task anew or updates the task at the same path.
        /// </summary>
        TASK_CREATE_OR_UPDATE = 6
    }

    /// <summary>
    /// How a registered task logs on.
    /// </summary>
    [TypeIdentifier("E34CB9F1-C7F7-424C-BE29-027DCC09363A", "TaskScheduler._TASK_LOGON_TYPE")]
    public enum _TASK_LOGON_TYPE
    {
        /// <summary>
        /// Runs the task only in the user's existing interactive session, so no password is stored.
        /// </summary>
        TASK_LOGON_INTERACTIVE_TOKEN = 3
    }

    /// <summary>
    /// The type of ITaskSettings.MultipleInstances.
    /// </summary>
    [TypeIdentifier("E34CB9F1-C7F7-424C-BE29-027DCC09363A", "TaskScheduler._TASK_INSTANCES_POLICY")]
    public enum _TASK_INSTANCES_POLICY
    {
    }

    /// <summary>
    /// The type of ITaskSettings.Compatibility.
    /// </summary>
    [TypeIdentifier("E34CB9F1-C7F7-424C-BE29-027DCC09363A", "TaskScheduler._TASK_COMPATIBILITY")]
    public enum _TASK_COMPATIBILITY
    {
    }
    #endregion
}
