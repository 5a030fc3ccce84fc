// Plain stand-in for the outside CommonRegister library (registration). It registers nothing:
// its dialog and its periodic check are only logged, and its actions are raised by nobody.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;

namespace CommonRegister
{
    public class RegisterHelper
    {
        public static RegisterHelper Instance { get; } = new RegisterHelper();

        public Action BuyProductAction { get; set; }
        public Action CustomerCenterAction { get; set; }
        public Action SupportAction { get; set; }
        public Action RegisterQueryAction { get; set; }
        public Action RegisterSuccessNaviWebUrlAction { get; set; }

        public void AutoCheckRegisterState(CultureInfo culture, string appName, Window owner)
        {
            Trace.WriteLine(string.Format("AutoCheckRegisterState {0} {1}: not available", culture, appName));
        }

        public void ShowReigster(CultureInfo culture, string appName, Window owner)
        {
            Trace.WriteLine(string.Format("ShowReigster {0} {1}: not available", culture, appName));
        }
    }
}
