/*
 * View-item plug-in that gives the Smart Client its id, a fixed name and the definition's
 * tree-node image as its icon.
 */
using System;
using System.Drawing;
using VideoOS.Platform.Client;

namespace MilestonePlugin.Client
{
    public class MilestonePluginViewItemPlugin : ViewItemPlugin
    {
        public override Guid Id
        {
            get { return MilestonePluginDefinition.MilestonePluginViewItemPlugin; }
        }

        public override string Name
        {
            get { return "MilestonePlugin"; }
        }

        public override Image Icon
        {
            get { return MilestonePluginDefinition.TreeNodeImage; }
        }

        /// <summary>
        /// Each call returns a new manager, so each view item keeps its own SomeName.
        /// </summary>
        public override ViewItemManager GenerateViewItemManager()
        {
            return new MilestonePluginViewItemManager();
        }
    }
}
