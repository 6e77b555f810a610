using System;
using System.Windows;

namespace Lantavik.Util.AutoLoad
{
    /// <summary>
    /// Used to notify event handlers that 
    /// data binding has changed.
    /// </summary>
    public class BindingChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the event args.
        /// </summary>
        /// <value>The event args.</value>
        public DependencyPropertyChangedEventArgs EventArgs { get; private set; }
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="BindingChangedEventArgs"/> class.
        /// </summary>
        /// <param name="e">The e.</param>
        public BindingChangedEventArgs(DependencyPropertyChangedEventArgs e)
        {
            // The property-change arguments are passed through unchanged, so handlers can read the
            // old and new values.
            EventArgs = e;
        }
    }
}
