using System.ComponentModel;

namespace Agilent.IQ.IQT
{
    /// <summary>
    /// Event handler delegate to move qual core's progress changed info to IQT
    /// </summary>
    public delegate void ProgressChangedEventHandler(ProgressChangedEventArgs e);
}
