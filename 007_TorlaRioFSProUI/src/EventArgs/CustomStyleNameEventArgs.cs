namespace TorlaRio.FSPro.UI.EventArgs
{
    using System;

    /// <summary>
    /// Custom style name event arguments.
    /// </summary>
    public class CustomStyleNameEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomStyleNameEventArgs" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public CustomStyleNameEventArgs(string name)
        {
            // Stored as given; a null name is not rejected.
            this.Name = name;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }
    }
}
