/*
 * Tools-options dialog plug-in that only reports its id, taken from the plug-in definition, and
 * the fixed name "MilestonePlugin".
 */
using System;
using VideoOS.Platform.Admin;

namespace MilestonePlugin.Admin
{
    public class MilestonePluginToolsOptionDialogPlugin : ToolsOptionsDialogPlugin
    {
        public override Guid Id
        {
            get { return MilestonePluginDefinition.MilestonePluginToolsOptionDialogPluginId; }
        }

        public override string Name
        {
            get { return "MilestonePlugin"; }
        }
    }
}
