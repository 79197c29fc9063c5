// Example that plays the host's part for the plug-in, and no more: "admin" (the default) shows what the
// Management Client shows for it; "smartclient NAME" shows its view item with the connection
// configuration NAME, in a WPF window (Windows only).
using System;
using System.Windows.Forms;
using MilestonePlugin;
using MilestonePlugin.Client;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Client;

namespace HostExample
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 1 && args[0] == "smartclient")
            {
                RunSmartClient(args[1]);
            }
            else
            {
                RunAdmin();
            }
        }

        /// <summary>
        /// The plug-in node's page, its connection configurations with New, Save and Delete, and the detail control.
        /// </summary>
        static void RunAdmin()
        {
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Administration;
            MilestonePluginDefinition definition = new MilestonePluginDefinition();
            definition.Init();
            ItemNode node = definition.ItemNodes[0];
            ItemManager manager = node.ItemManager;

            Form form = new Form { Text = definition.Name, Width = 900, Height = 450 };
            ListBox items = new ListBox { Dock = DockStyle.Left, Width = 200, DisplayMember = "Name" };
            UserControl detail = manager.GenerateDetailUserControl();
            detail.Dock = DockStyle.Fill;
            UserControl page = definition.GenerateUserControl();
            page.Dock = DockStyle.Top;
            page.Height = 60;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35 };
            Button newButton = new Button { Text = "New" };
            Button saveButton = new Button { Text = "Save" };
            Button deleteButton = new Button { Text = "Delete" };
            buttons.Controls.AddRange(new Control[] { newButton, saveButton, deleteButton });
            form.Controls.AddRange(new Control[] { detail, items, page, buttons });

            Action<int> refresh = index =>
            {
                items.DataSource = manager.GetItems();
                items.SelectedIndex = Math.Min(index, items.Items.Count - 1);
            };
            items.SelectedIndexChanged += (s, e) =>
            {
                if (items.SelectedItem is Item item)
                {
                    manager.FillUserControl(item);
                }
            };
            newButton.Click += (s, e) =>
            {
                manager.CreateItem(null, new FQID { ObjectId = Guid.NewGuid(), Kind = node.Kind });
                refresh(int.MaxValue);
            };
            saveButton.Click += (s, e) =>
            {
                int index = items.SelectedIndex;
                manager.ValidateAndSaveUserControl();
                refresh(index);
            };
            deleteButton.Click += (s, e) =>
            {
                if (items.SelectedItem is Item item)
                {
                    manager.DeleteItem(item);
                    refresh(0);
                }
            };
            refresh(0);
            Application.Run(form);
        }

        /// <summary>
        /// The view item with SomeName set to the configuration's name. WPF stays in this method, so that the
        /// admin part also runs where there is no WPF.
        /// </summary>
        static void RunSmartClient(string name)
        {
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.SmartClient;
            MilestonePluginDefinition definition = new MilestonePluginDefinition();
            definition.Init();
            MilestonePluginViewItemManager manager = (MilestonePluginViewItemManager)definition.ViewItemPlugins[0].GenerateViewItemManager();
            manager.SomeName = name;
            ViewItemWpfUserControl control = manager.GenerateViewItemWpfUserControl();
            control.Init();
            System.Windows.Window window = new System.Windows.Window { Title = definition.Name, Content = control, Width = 900, Height = 600 };
            window.Closed += (s, e) => control.Close();
            new System.Windows.Application().Run(window);
        }
    }
}
