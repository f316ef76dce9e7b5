namespace Microsoft.Win32.Security
{
    public class SecurityDescriptor { }
}
