/*
 * Background plug-in that gives the host its id and name; Init and Close have empty bodies, so no
 * background work runs.
 */
using System;
using VideoOS.Platform.Background;

namespace MilestonePlugin.Background
{
    public class MilestonePluginBackgroundPlugin : BackgroundPlugin
    {
        public override Guid Id
        {
            get { return MilestonePluginDefinition.MilestonePluginBackgroundPlugin; }
        }

        public override string Name
        {
            get { return "MilestonePlugin"; }
        }

        public override void Init()
        {
        }

        public override void Close()
        {
        }
    }
}
