/*
 * Checks what MilestonePluginDefinition.Init registers for each environment type, and how
 * connection settings move through the item manager's detail control into the platform
 * configuration. EnvironmentManager.Instance is shared between tests, so each test sets
 * EnvironmentType before building and initialising a definition, because the expected plugin sets
 * depend on it. The configuration test runs in a fixed order: fill the control from an item, type
 * into its text boxes, then validate and save.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MilestonePlugin.Admin;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using Xunit;

namespace MilestonePlugin.Tests
{
    public class PluginDefinitionTests
    {
        [Fact]
        public void InitUnderAdministrationRegistersTheManagementClientParts()
        {
            // Set before Init, because Init decides from the environment type which plugins to
            // register.
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Administration;
            var definition = new MilestonePluginDefinition();
            definition.Init();

            // Assert.Single both requires exactly one item node and returns it, so its ItemManager
            // can be type-checked.
            Assert.IsType<MilestonePluginItemManager>(Assert.Single(definition.ItemNodes).ItemManager);
            Assert.IsType<MilestonePluginTabPlugin>(Assert.Single(definition.TabPlugins));
            Assert.IsType<MilestonePluginToolsOptionDialogPlugin>(Assert.Single(definition.ToolsOptionsDialogPlugins));
            Assert.IsType<Background.MilestonePluginBackgroundPlugin>(Assert.Single(definition.BackgroundPlugins));
            Assert.Empty(definition.ViewItemPlugins);
            Assert.NotNull(definition.Icon);
            // GenerateUserControl must return a HelpPage whose first child control's text mentions
            // the view item, the part an administrator does not get here.
            Assert.Contains("view item", Assert.IsType<HelpPage>(definition.GenerateUserControl()).Controls[0].Text);
        }

        [Fact]
        public void InitUnderSmartClientRegistersTheViewItemAndBackgroundPlugins()
        {
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.SmartClient;
            var definition = new MilestonePluginDefinition();
            definition.Init();

            Assert.IsType<Client.MilestonePluginViewItemPlugin>(Assert.Single(definition.ViewItemPlugins));
            Assert.IsType<Background.MilestonePluginBackgroundPlugin>(Assert.Single(definition.BackgroundPlugins));
            // Tab plugins are not expected outside Administration; the background plugin is
            // expected in both environments.
            Assert.Empty(definition.TabPlugins);
        }

        [Fact]
        public void ConnectionConfigurationsAreCreatedEditedSavedAndDeleted()
        {
            // Sets PLATFORM_CONFIGURATION before Init to a .json path named by a new GUID under
            // the temp folder, so every run gets a path of its own.
            Environment.SetEnvironmentVariable("PLATFORM_CONFIGURATION", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Administration;
            var definition = new MilestonePluginDefinition();
            definition.Init();
            ItemManager manager = definition.ItemNodes[0].ItemManager;
            // One detail control is created and reused. FillUserControl loads an item into it, and
            // ValidateAndSaveUserControl saves what was typed to the item last filled.
            UserControl control = manager.GenerateDetailUserControl();

            // A null parent and an FQID with a new ObjectId and the plugin kind, so the two items
            // differ only by their ids.
            Item first = manager.CreateItem(null, new FQID { ObjectId = Guid.NewGuid(), Kind = MilestonePluginDefinition.MilestonePluginKind });
            Item second = manager.CreateItem(null, new FQID { ObjectId = Guid.NewGuid(), Kind = MilestonePluginDefinition.MilestonePluginKind });
            manager.FillUserControl(first);
            TypeInto(control, "first", "localhost:8080", "operator", "secret");
            Assert.True(manager.ValidateAndSaveUserControl());
            manager.FillUserControl(second);
            TypeInto(control, "second", "127.0.0.1:9000", "admin", "other");
            Assert.True(manager.ValidateAndSaveUserControl());

            // Read back through the platform Configuration by plugin id and kind, not through the
            // manager. The names must come back in creation order.
            var items = Configuration.Instance.GetItemConfigurations(MilestonePluginDefinition.MilestonePluginPluginId, null, MilestonePluginDefinition.MilestonePluginKind);
            Assert.Equal(new[] { "first", "second" }, items.Select(i => i.Name));
            // The fields are stored under the keys URL, User and Password, and the password is
            // read back as it was typed.
            Assert.Equal("localhost:8080", items[0].Properties["URL"]);
            Assert.Equal("operator", items[0].Properties["User"]);
            Assert.Equal("secret", items[0].Properties["Password"]);
            Assert.Equal("127.0.0.1:9000", items[1].Properties["URL"]);

            // After the delete, GetItems keeps only the second item, and filling the control from
            // it shows that item's password, "other".
            manager.DeleteItem(items[0]);
            Assert.Equal("second", Assert.Single(manager.GetItems()).Name);
            manager.FillUserControl(manager.GetItems()[0]);
            Assert.Equal("other", control.Controls.Find("passwordTextBox", true)[0].Text);
        }

        /// <summary>
        /// Controls.Find with searchAllChildren true also finds text boxes nested in panels.
        /// Indexing [0] throws if a named box is missing.
        /// </summary>
        private static void TypeInto(UserControl control, string name, string url, string user, string password)
        {
            control.Controls.Find("nameTextBox", true)[0].Text = name;
            control.Controls.Find("urlTextBox", true)[0].Text = url;
            control.Controls.Find("userTextBox", true)[0].Text = user;
            control.Controls.Find("passwordTextBox", true)[0].Text = password;
        }
    }
}
