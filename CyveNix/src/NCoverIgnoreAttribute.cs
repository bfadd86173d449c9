using System;

namespace CyveNix {
    /// <summary>
    /// Dummy attribute for code coverage
    /// NCover will use reflection to look for
    /// this attribute to determine whether or not
    /// to include the covered item in code coverage
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NCoverIgnoreAttribute:Attribute {
        /// <summary>
        /// The attribute carries no data; only its presence on a member matters to the tool that
        /// looks for it.
        /// </summary>
        public NCoverIgnoreAttribute() {
        }
    }
}
