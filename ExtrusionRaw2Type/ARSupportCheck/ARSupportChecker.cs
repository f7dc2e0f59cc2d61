/*
 * Answers whether AR is supported; this check always answers false.
 */
using UnityEngine;

namespace ARSupportCheck
{
    public class ARSupportChecker
    {
        public static bool IsSupported()
        {
            return false;
        }
    }
}
