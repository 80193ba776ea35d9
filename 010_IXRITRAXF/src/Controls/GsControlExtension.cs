using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    /// <summary>
    /// Hilfsklasse mit Erweiterungen für Controls
    /// </summary>
    public static class GsControlExtension
    {
        /// <summary>
        /// Find the Parent Page.
        /// </summary>
        /// <returns>The <see cref="Page"/>.</returns>
        /// <param name="e">Element The <see cref="Element"/>.</param>
        public static Page FindPage(this Element e)
        {
            // The search starts at the parent, so a Page passed in returns its enclosing page
            // rather than itself. A null element, or one with no Page ancestor, gives null.
            if (e != null)
            {
                for (var element = e.Parent; element != null; element = element.Parent)
                {
                    if (element is Page)
                    {
                        return element as Page;
                    }
                }
            }

            return null;
        }
    }
}
