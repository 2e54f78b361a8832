using System.Windows.Input;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents the cancelable editor activation event arguments
    /// </summary>
    public class EditorActivationCancelEventArgs : GridCellCancelEventArgs
    {
        /// <summary>
        /// The only constructor always replaces this default with the flag it is given.
        /// </summary>
        private EditorActivationFlags activationFlags = EditorActivationFlags.MOUSE_DBLCLICK;

        /// <summary>
        /// Gets the way the editor is activated
        /// </summary>
        public EditorActivationFlags ActivationFlags
        {
            get { return activationFlags; }
        }

        /// <summary>
        /// Holds whatever the caller passes. The type allows null, so handlers should check for
        /// null before using it when the editor is not opened by a key.
        /// </summary>
        private KeyEventArgs keyArgs;

        /// <summary>
        /// Gets the key args if the editor is activated by keypress
        /// </summary>
        public KeyEventArgs KeyEventArgs
        {
            get { return keyArgs; }
        }

        /// <summary>
        /// Constructs new instance of the <see cref="EditorActivationCancelEventArgs"/> class
        /// </summary>
        /// <param name="cell">The grid cell associated with the event</param>
        public EditorActivationCancelEventArgs(GridCell cell,
            EditorActivationFlags editorActivationFlag, KeyEventArgs keyArgs)
            : base(cell)
        {
            this.activationFlags = editorActivationFlag;
            this.keyArgs = keyArgs;
        }
    }
}
