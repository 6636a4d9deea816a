using System;
using System.Windows.Forms;

namespace Sage.PL.Forte.Subjects.Module.Helpers
{
    /// <summary>
    /// Implementation of IWin32Window - the Windows Forms interface for a window handle 
    /// </summary>
    public class Win32WindowForms : IWin32Window
    {
        #region Constructors

        public Win32WindowForms(IntPtr handle)
        {
            this.Handle = handle;
        }

        #endregion

        #region Implementation IWin32Window

        /// <summary>
        /// The setter lets the handle be replaced after construction; nothing checks that it points
        /// to a live window.
        /// </summary>
        public IntPtr Handle { get; set; }

        #endregion

    }
}
