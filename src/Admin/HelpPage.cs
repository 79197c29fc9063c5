/*
 * Shows one fixed help text in a label that fills the control, telling the user to add controller
 * connections here and to pick one by name in a view item.
 */
using System.Windows.Forms;

namespace MilestonePlugin.Admin
{
    /// <summary>
    /// Page of the plug-in's node in the Management Client.
    /// </summary>
    public class HelpPage : UserControl
    {
        public HelpPage()
        {
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                Text = "Add a connection to the video-wall controller under this node: its Name, URL, User and Password.\r\n" +
                    "In the Smart Client, choose that Name in the properties of a view item."
            });
            // Only the width is set here; the host example docks the page to the top and sets its
            // height to 60.
            Width = 500;
        }
    }
}
