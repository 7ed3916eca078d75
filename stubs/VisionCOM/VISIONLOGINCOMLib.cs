// Stand-in for the GP system's login COM library (VISIONLOGINCOMLib), which cannot be had here.
// Sign-in is not rebuilt: Login always succeeds. The running GP application is played from the
// environment variables GP_PATIENT_ID (the selected patient) and GP_CONSULTATION_ID (the open
// consultation).
using System;
using System.Collections.Generic;

namespace VISIONLOGINCOMLib
{
    public enum VisionLoginResultConstants
    {
        VisionLoginResultSuccess,
    }

    public enum VisionAppOrder
    {
        VisionAppOrderTopDown,
        VisionAppOrderBottomUp,
    }

    public class VisionLoginClass
    {
        // Registered window messages are numbered from 0xC000 up, in the order of registration.
        private static readonly List<string> messages = new List<string>();

        public VisionLoginResultConstants Login() => VisionLoginResultConstants.VisionLoginResultSuccess;

        public int RegisterWindowMessage(string name)
        {
            lock (messages)
            {
                if (!messages.Contains(name)) messages.Add(name);
                return 0xC000 + messages.IndexOf(name);
            }
        }

        /// <summary>Answers the selected patient for the message registered under a name ending "_15",
        /// and the open consultation for "_17": returns 1 with the answer in result, or 0 leaving result
        /// alone when the application has none or does not know the message.</summary>
        public int SendMessageToApp(int app, int message, int wParam, int lParam, ref int result, VisionAppOrder order)
        {
            string name;
            lock (messages) name = message >= 0xC000 && message < 0xC000 + messages.Count ? messages[message - 0xC000] : "";
            string variable = name.EndsWith("_15") ? "GP_PATIENT_ID" : name.EndsWith("_17") ? "GP_CONSULTATION_ID" : null;
            string value = variable == null ? null : Environment.GetEnvironmentVariable(variable);
            if (value == null) return 0;
            result = int.Parse(value);
            return 1;
        }
    }
}
