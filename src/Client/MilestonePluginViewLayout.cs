/*
 * Defines a fixed Smart Client view layout with three item rectangles: one across the top half and
 * two side by side in the bottom half. All setters are empty, so icon, rectangles, id and name
 * cannot be changed.
 */
using System;
using System.Drawing;
using VideoOS.Platform.Client;

namespace MilestonePlugin.Client
{
    public class MilestonePluginViewLayout : ViewLayout
    {
        public override Image Icon
        {
            get { return MilestonePluginDefinition.TreeNodeImage; }
            set { }
        }

        public override System.Drawing.Rectangle[] Rectangles
        {
            get
            {
                // Rectangles are (x, y, width, height): the top spans 999 by 499, and the lower
                // two start at x 0 and 499 with y 499.
                return new Rectangle[] {
                    new Rectangle(0,0, 999, 499),
                    new Rectangle(0,499, 499, 499),
                    new Rectangle(499,499, 499, 499) };
            }
            set {}
        }

        public override Guid Id
        {
            get
            {
                return MilestonePluginDefinition.MilestonePluginViewLayoutId;
            }
            set { }
        }

        public override string DisplayName
        {
            get { return "MilestonePlugin"; }
            set { }
        }
    }
}
