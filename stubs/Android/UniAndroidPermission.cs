// Stand-in for UniAndroidPermission (Android runtime-permission plugin): records the calls; this machine has no runtime permissions, so every one is held and a request answers nothing.
using System;
using System.Collections.Generic;

public static class UniAndroidPermission
{
    public class Call
    {
        public string Method;
        public AndroidPermission Permission;
    }

    // Every call, in order (tests read it).
    public static readonly List<Call> Calls = new List<Call>();

    public static bool IsPermitted(AndroidPermission permission)
    {
        Calls.Add(new Call { Method = "IsPermitted", Permission = permission });
        return true;
    }

    public static void RequestPremission(AndroidPermission permission, Action onAllow, Action onDeny)
    {
        Calls.Add(new Call { Method = "RequestPremission", Permission = permission });
    }
}
