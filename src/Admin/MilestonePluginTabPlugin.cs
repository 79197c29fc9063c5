/*
 * Tab plug-in that only gives the host its id, taken from the plug-in definition, and a fixed
 * name.
 */
using System;
using VideoOS.Platform.Admin;

namespace MilestonePlugin.Admin
{
    public class MilestonePluginTabPlugin : TabPlugin
    {
        public override Guid Id
        {
            get { return MilestonePluginDefinition.MilestonePluginTabPluginId; }
        }

        public override string Name
        {
            get { return "MilestonePlugin"; }
        }
    }
}
