using Prism.Interactivity.InteractionRequest;
using System.Collections.Generic;
using System.Linq;

namespace VeltaLix.Notifications
{
    /// <summary>
    /// Used to provide multiple string selection
    /// </summary>
    public class ItemSelectionNotification : Confirmation
    {
        /// <summary>
        /// Default CTOR
        /// </summary>
        public ItemSelectionNotification()
        {
            // Items is never null. The other constructor chains here first, so it can add straight
            // away.
            this.Items = new List<string>();
            this.SelectedItem = null;
        }

        /// <summary>
        /// CTOR that accepts an IEnumerable of strings
        /// </summary>
        public ItemSelectionNotification(IEnumerable<string> items)
            : this()
        {
            // The sequence is copied, so later changes to it aren't seen. A null sequence throws
            // here.
            foreach (var item in items)
            {
                this.Items.Add(item);
            }
        }

        /// <summary>
        /// Items to be selected from
        /// </summary>
        public IList<string> Items { get; private set; }

        /// <summary>
        /// Item to be selected
        /// </summary>
        public string SelectedItem { get; set; }
    }
}
