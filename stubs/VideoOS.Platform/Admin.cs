// Stand-in of the video-management host's SDK (assembly VideoOS.Platform): the Management Client's
// plug-in parts and the background plug-in, with the members that the host calls.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VideoOS.Platform.Admin
{
    /// <summary>
    /// Edits the items of an item node: the host shows the detail control, fills it with the chosen item
    /// and saves it.
    /// </summary>
    public abstract class ItemManager
    {
        public abstract UserControl GenerateDetailUserControl();
        public abstract void FillUserControl(Item item);
        public abstract bool ValidateAndSaveUserControl();
        public abstract List<Item> GetItems();
        public abstract Item CreateItem(Item parentItem, FQID suggestedFQID);
        public abstract void DeleteItem(Item item);
    }

    public abstract class TabPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
    }

    public abstract class ToolsOptionsDialogPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
    }
}

namespace VideoOS.Platform.Background
{
    public abstract class BackgroundPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract void Init();
        public abstract void Close();
    }
}
