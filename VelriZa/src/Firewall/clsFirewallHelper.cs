/*
 * Queries Windows Firewall through the late-bound HNetCfg.FwPolicy2 COM object to check whether a
 * named rule group is enabled for the given profiles.
 */
using System;
using VelriZa.Enumeration;

namespace VelriZa.Firewall
{

    public class clsFirewallHelper
    {
        static object GetFwPolicy2()
        {
            Type tFwPolicy2 = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            return Activator.CreateInstance(tFwPolicy2);
        }

        /// <summary>
        /// Bit flags, so profiles can be combined with | or the Add extension before being passed
        /// on.
        /// </summary>
        public enum NET_FW_PROFILE_TYPE2
        {
            NET_FW_PROFILE2_DOMAIN = 1,
            NET_FW_PROFILE2_PRIVATE = 2,
            NET_FW_PROFILE2_PUBLIC = 4,
            NET_FW_PROFILE2_ALL = 0x7fffffff
        }

        public enum Groups
        {
            /// <summary>
            /// StringEnum.GetStringValue turns this member into the text form usable as groupName.
            /// </summary>
            [StringValue("File and Printer Sharing")]
            FILE_PRINTER_SHARING
        }

        public static bool IsRuleGroupEnabled(string groupName, NET_FW_PROFILE_TYPE2 profile)
        {
            bool blnReturn = false;

            try
            {
                // Get the policy
                dynamic fwPolicy2 = GetFwPolicy2();

                // Check the status
                blnReturn = fwPolicy2.IsRuleGroupEnabled(profile, groupName);
            }
            catch 
            {
                // COM failures propagate unchanged, including an unregistered ProgID.
                throw;
            }

            return blnReturn;
        }

    }
}
