using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;

namespace MilestonePlugin.Admin
{
    /// <summary>
    /// Manages the connection configurations under the plug-in's node in the Management Client.
    /// Each item keeps Name, URL, User and Password, which the view item reads in LoadConfiguration.
    /// </summary>
    public class MilestonePluginItemManager : ItemManager
    {
        private Guid _kind;
        private MilestonePluginUserControl _userControl;
        private Item _item;

        public MilestonePluginItemManager(Guid kind)
        {
            _kind = kind;
        }

        /// <summary>
        /// Creates the control that edits the item chosen in the Management Client.
        /// </summary>
        public override UserControl GenerateDetailUserControl()
        {
            _userControl = new MilestonePluginUserControl();
            return _userControl;
        }

        /// <summary>
        /// Shows the item in the detail control. This item is the one that is saved next.
        /// </summary>
        public override void FillUserControl(Item item)
        {
            _item = item;
            _userControl.FillContent(item);
        }

        /// <summary>
        /// Stores the Name and the properties "URL", "User" and "Password" from the detail control.
        /// </summary>
        public override bool ValidateAndSaveUserControl()
        {
            if (_item != null)
            {
                _userControl.UpdateItem(_item);
                Configuration.Instance.SaveItemConfiguration(MilestonePluginDefinition.MilestonePluginPluginId, _item);
            }
            return true;
        }

        public override List<Item> GetItems()
        {
            return Configuration.Instance.GetItemConfigurations(MilestonePluginDefinition.MilestonePluginPluginId, null, _kind);
        }

        public override Item CreateItem(Item parentItem, FQID suggestedFQID)
        {
            _item = new Item { FQID = suggestedFQID, Name = "New connection" };
            Configuration.Instance.SaveItemConfiguration(MilestonePluginDefinition.MilestonePluginPluginId, _item);
            return _item;
        }

        public override void DeleteItem(Item item)
        {
            Configuration.Instance.DeleteItemConfiguration(MilestonePluginDefinition.MilestonePluginPluginId, item);
        }
    }
}
