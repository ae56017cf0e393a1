// Stand-in for the cloud file-sharing service and its client library: the models the project reads and writes.
using System;
using System.Collections.Generic;

namespace MeldaRix.Api.Client.Models
{
    public class ODataObject
    {
        public string Id { get; set; }
        public Uri url { get; set; }
    }

    public class ODataFeed<T> : ODataObject
    {
        public IEnumerable<T> Feed { get; set; }
    }

    public class Item : ODataObject
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public DateTime? CreationDate { get; set; }
        public Item Parent { get; set; }
        public Zone Zone { get; set; }
    }

    public class File : Item
    {
        public long? FileSizeBytes { get; set; }
        public string Hash { get; set; }
        public DateTime? ClientModifiedDate { get; set; }
    }

    public class Folder : Item
    {
        public FolderInfo Info { get; set; }
        public IEnumerable<Item> Children { get; set; }
    }

    public class FolderInfo
    {
        public bool? IsAccountRoot { get; set; }
        public bool? IsAHomeFolder { get; set; }
    }

    public class Zone : ODataObject
    {
        public SafeEnum<ZoneService> ZoneServices { get; set; }
    }

    [Flags]
    public enum ZoneService
    {
        SupportsTwoStageUploadMulti = 1
    }

    /// <summary>
    /// An enum value as the service sends it.
    /// </summary>
    public class SafeEnum<T> where T : struct
    {
        public SafeEnum(T value)
        {
            Enum = value;
        }

        public T? Enum { get; }

        public static implicit operator SafeEnum<T>(T value)
        {
            return new SafeEnum<T>(value);
        }

        public override string ToString()
        {
            return Enum.ToString();
        }
    }

    public enum UploadMethod
    {
        Standard,
        Html5,
        TwoStageMulti,
        ThreadedStaged,
        ThreadedTwoStageMulti
    }

    public enum ItemOrderingMode
    {
        Default
    }

    public enum UserRole
    {
        SysAdmin, FcAdmin, FcResponsibleUserWithAdminPriv, FcResponsibleUserWithExecUser, FcStandardUserWithAdminPriv,
        FcStandardUserWithExecUser, FcUserWithAdminPriv, FcUserWithExecPriv, ExecUser, FcCertifiedUser, FcCertifiedUserWithAdmin,
        FcCertifiedUserWithExec, IpDocumentComposer, IpDocumentAdmin, FcPowerUser, FcPowerUserWithAdmin, FcPowerUserWithExec,
        IpDocumentSender, FcUser, IpDocumentViewer, FcResponsibleUser, FcPowerUserWithExecandAdmin, FcCertifiedUserWithExecandAdmin,
        FcStandardUser, FcResponsibleUserWithExecandAdmin, FcUserWithExecandAdmin, Custom
    }

    public class Principal : ODataObject
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        public string Domain { get; set; }
    }

    public class User : Principal
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string Company { get; set; }
        public string Password { get; set; }
        public IEnumerable<SafeEnum<UserRole>> Roles { get; set; }
    }

    public class AccountUser : User
    {
        public bool? IsAdministrator { get; set; }
        public bool? CanCreateFolders { get; set; }
        public bool? CanUseFileBox { get; set; }
        public bool? CanManageUsers { get; set; }
    }

    public class Contact : Principal
    {
    }

    public class Group : Principal
    {
        public IEnumerable<Contact> Contacts { get; set; }
    }

    public class UserInfo
    {
        public PlanFeatures PlanFeatures { get; set; }
    }

    public class PlanFeatures
    {
        public bool IsAdministrator { get; set; }
    }

    public class Metadata : ODataObject
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class AccessControl : ODataObject
    {
        public Principal Principal { get; set; }
        public bool? CanView { get; set; }
        public bool? CanDownload { get; set; }
        public bool? CanUpload { get; set; }
        public bool? CanDelete { get; set; }
        public bool? CanManagePermissions { get; set; }
        public bool? IsInherited { get; set; }
    }
}

namespace MeldaRix.Api.Client.Enums
{
    public enum ItemAlias
    {
        Home
    }
}
