/*
 * ModernWindow subclass that RegisterLimitDialog derives from; its constructor only calls the base
 * constructor.
 */
using GarlaRel.Helper;
using System.Windows;
using TS.UI;
using TS.UI.Controls;

namespace GarlaRel.Dialogs
{
    public class BaseWindow : ModernWindow
    {
        public BaseWindow():base()
        {
        }
    }
}
