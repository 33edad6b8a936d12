using System;
using System.Security.Principal;

namespace evdaro.UserInterface
{
    public static class Vista
    {
        /// <summary>
        /// True when the process runs with administrator rights; false where that cannot be told.
        /// </summary>
        public static bool IsElevated()
        {
            try
            {
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
