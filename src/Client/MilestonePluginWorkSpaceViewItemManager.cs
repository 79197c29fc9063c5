using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace MilestonePlugin.Client
{
    // Handles ViewItemManager for Workspace
    public class MilestonePluginWorkSpaceViewItemManager : ViewItemManager
    {
        public MilestonePluginWorkSpaceViewItemManager()
          : base("MilestonePluginWorkSpaceViewItemManager")
        {
        }

        // Called to create the user control shown in the Workspace.
        public override ViewItemWpfUserControl GenerateViewItemWpfUserControl()
        {
            // Each call returns a new control with its own lists and selection; the UnifyClient
            // instance is shared.
            return new MilestonePluginWorkSpaceViewItemWpfUserControl();
        }
    }
}
