// Stand-in for the third-party Microsoft.Win32.Security library (a .NET wrapper of the Win32 ACL functions), with only
// the members the program calls. On this system an allowed GENERIC_ALL entry for "Users" is applied by making the file
// or folder readable and writable (folders also searchable) by every local user with chmod.
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Win32.Security
{
    public enum SECURITY_INFORMATION
    {
        DACL_SECURITY_INFORMATION = 0x4
    }

    public enum AccessType : uint
    {
        GENERIC_ALL = 0x10000000
    }

    public class Sid
    {
        public readonly string AccountName;

        public Sid(string accountName)
        {
            AccountName = accountName;
        }
    }

    public class AceAccessAllowed
    {
        public readonly Sid Sid;
        public readonly AccessType AccessType;

        public AceAccessAllowed(Sid sid, AccessType accessType)
        {
            Sid = sid;
            AccessType = accessType;
        }
    }

    public class Dacl
    {
        internal ArrayList Aces = new ArrayList();

        public void AddAce(AceAccessAllowed ace)
        {
            Aces.Add(ace);
        }

        public void RemoveAces(Sid sid)
        {
            for (int i = Aces.Count - 1; i >= 0; i--)
                if (((AceAccessAllowed)Aces[i]).Sid.AccountName == sid.AccountName)
                    Aces.RemoveAt(i);
        }
    }

    public class SecurityDescriptor
    {
        private Dacl dacl = new Dacl();

        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, uint mode);

        public static SecurityDescriptor GetFileSecurity(string fileName, SECURITY_INFORMATION securityInformation)
        {
            return new SecurityDescriptor();
        }

        public Dacl Dacl
        {
            get { return dacl; }
        }

        public void SetDacl(Dacl dacl)
        {
            this.dacl = dacl;
        }

        public void SetFileSecurity(string fileName, SECURITY_INFORMATION securityInformation)
        {
            foreach (AceAccessAllowed ace in dacl.Aces)
            {
                if (ace.Sid.AccountName == "Users" && ace.AccessType == AccessType.GENERIC_ALL)
                {
                    string path = fileName.Replace('\\', '/');
                    if (chmod(path, Directory.Exists(path) ? 0x1FFu : 0x1B6u) != 0)  // 0777 : 0666
                        throw new IOException("Could not set permissions of " + path + " (errno " + Marshal.GetLastWin32Error() + ").");
                }
            }
        }
    }
}
