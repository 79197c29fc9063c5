using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Client;
using VideoOS.Platform.Background;
using System.Drawing;
using System.Windows.Forms;
namespace MilestonePlugin
{

    /// <summary>
    /// Example of a PluginDefinition for MIP SDK Integration plugin.
    /// </summary>
    public class MilestonePluginDefinition: PluginDefinition
    {


        /// <summary>
        /// Init fills these lists according to the environment. A list that is never filled stays
        /// empty and reports no parts of that kind.
        /// </summary>
        private List<BackgroundPlugin> _backgroundPlugins = new List<BackgroundPlugin>();
        private System.Collections.ObjectModel.Collection<SettingsPanelPlugin> _settingsPanelPlugins = new System.Collections.ObjectModel.Collection<SettingsPanelPlugin>();
        private List<ViewItemPlugin> _viewItemPlugins = new List<ViewItemPlugin>();
        private List<ItemNode> _itemNodes = new List<ItemNode>();
        private List<SidePanelPlugin> _sidePanelPlugins = new List<SidePanelPlugin>();
        private List<string> _messageIdStrings = new List<string>();
        private List<SecurityAction> _securityActions = new List<SecurityAction>();
        private List<WorkSpacePlugin> _workSpacePlugins = new List<WorkSpacePlugin>();
        private List<TabPlugin> _tabPlugins = new List<TabPlugin>();
        private List<ViewItemToolbarPlugin> _viewItemToolbarPlugins = new List<ViewItemToolbarPlugin>();
        private List<WorkSpaceToolbarPlugin> _workSpaceToolbarPlugins = new List<WorkSpaceToolbarPlugin>();
        /// <summary>
        /// This layout exists from construction, before Init runs, and Close does not clear this
        /// list.
        /// </summary>
        private List<ViewLayout> _viewLayouts = new List<ViewLayout>() { new Client.MilestonePluginViewLayout() };
        private List<ToolsOptionsDialogPlugin> _toolsOptionsDialogPlugins = new List<ToolsOptionsDialogPlugin>();
        /// <summary>
        /// Static, so both images load from the resources once per process, on first use of the
        /// type.
        /// </summary>
        private static Image _treeNodeImage = Properties.Resources.FavIcon;
        private static Image _topTreeNodeImage = Properties.Resources.Server;
        private UserControl _treeNodeInfoUserControl;
        #region Private fields

        /// <summary>
        /// Guid for the MIP SDK Integration plugin
        /// </summary>
        internal static Guid MilestonePluginPluginId = new Guid("cb62b13c-2ae9-4254-a038-7553f0671b1b");
        
        /// <summary>
        /// Guid for the MIP SDK Integration Kind
        /// </summary>
        internal static Guid MilestonePluginKind = new Guid("0e576765-5dd4-4a2d-baf2-5c4927700669");
        /// <summary>
        /// Guid for the MIP SDK Integration Side Panel
        /// </summary>
        internal static Guid MilestonePluginSidePanel = new Guid("9aa0226f-a3df-4111-baf5-1cd32c87ba59");
        /// <summary>
        /// Guid for the MIP SDK Integration MIP SDK Integration View Item Plugin
        /// </summary>
        internal static Guid MilestonePluginViewItemPlugin = new Guid("836dddc0-507e-4846-93f1-040343117602");
        /// <summary>
        /// Guid for the MIP SDK Integration settings panel
        /// </summary>
        internal static Guid MilestonePluginSettingsPanel = new Guid("37cf809d-3030-4ff8-8186-63bbf4499390");
        /// <summary>
        /// Guid for the MIP SDK Integration Background plugin
        /// </summary>
        internal static Guid MilestonePluginBackgroundPlugin = new Guid("e7b124bf-9914-42e6-a804-d60a7cfce58e");

        /// <summary>
        /// Guid for the MIP SDK Integration WorkSpace plugin
        /// </summary>
        internal static Guid MilestonePluginWorkSpacePluginId = new Guid("671e5a63-a804-452e-bddd-a76ecbe360bd");
        /// <summary>
        /// Guid for the MIP SDK Integration ViewItem plugin
        /// </summary>
        internal static Guid MilestonePluginWorkSpaceViewItemPluginId = new Guid("6da04f1b-8f8d-46d0-af06-083111269d2d");
        /// <summary>
        /// Guid for the MIP SDK Integration Tab plugin
        /// </summary>
        internal static Guid MilestonePluginTabPluginId = new Guid("daea3510-f7e1-4233-b8fa-9c831155ec90");

        /// <summary>
        /// Guid for the MIP SDK Integration ViewLayout
        /// </summary>
        internal static Guid MilestonePluginViewLayoutId = new Guid("e6ece132-1abd-41c2-a72b-0aace278fec2");

        /// <summary>
        /// Guid for the MIP SDK Integration WorkSpaceToolbar
        /// </summary>
        internal static Guid MilestonePluginWorkSpaceToolbarPluginId = new Guid("cfdeeb3c-ec53-43df-83c1-eb8ab0bf0594");

        /// <summary>
        /// Guid for the MIP SDK Integration ViewItemToolbar
        /// </summary>
        internal static Guid MilestonePluginViewItemToolbarPluginId = new Guid("2de55904-756b-427e-8316-ce5100ac4812");
        /// <summary>
        /// Guid for the MIP SDK Integration ToolsOptionDialog
        /// </summary>
        internal static Guid MilestonePluginToolsOptionDialogPluginId = new Guid("dccf654c-32fa-4158-9caa-c877410ac650");

        #endregion

        /// <summary>
        /// The same image is given to the item node in Init.
        /// </summary>
        internal static Image TreeNodeImage
        {
            get { return _treeNodeImage; }
        }
        #region Public methods

        /// <summary>
        /// Initializes the PluginDefinition
        /// </summary>
        /// <remarks>The method is called at startup</remarks>
        public override void Init()
        {
            // Registered in every environment, before the environment checks. The item manager
            // gets the same kind Guid as the node. ItemsAllowed.Many lets several items of this
            // kind exist.
            _itemNodes.Add(new ItemNode(MilestonePluginKind, Guid.Empty, "eyeUnify Plugin for Milestone", _treeNodeImage, "eyeUnify Plugins for Milestone", _treeNodeImage, Category.Hidden, true, ItemsAllowed.Many, new Admin.MilestonePluginItemManager(MilestonePluginKind), null));
             

            // The two checks are separate, so an environment that is neither Smart Client nor
            // Administration gets neither set of plugins.
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.SmartClient)
            {
                _viewItemPlugins.Add(new Client.MilestonePluginViewItemPlugin());
            }
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Administration)
            {
                _tabPlugins.Add(new Admin.MilestonePluginTabPlugin());
                _toolsOptionsDialogPlugins.Add(new Admin.MilestonePluginToolsOptionDialogPlugin());
            }
            // Added in every environment, unlike the plugins above.
            _backgroundPlugins.Add(new Background.MilestonePluginBackgroundPlugin());
        }

        /// <summary>
        /// Called when the PluginDefinition is terminated
        /// </summary>
        public override void Close()
        {
            // Empties the lists Init fills, so a later Init starts from empty and adds no
            // duplicates. _viewLayouts, _messageIdStrings and _securityActions keep their
            // contents.
            _itemNodes.Clear();
            _sidePanelPlugins.Clear();
            _viewItemPlugins.Clear();
            _settingsPanelPlugins.Clear();
            _backgroundPlugins.Clear();
            _workSpacePlugins.Clear();
            _tabPlugins.Clear();
            _viewItemToolbarPlugins.Clear();
            _workSpaceToolbarPlugins.Clear();
            _toolsOptionsDialogPlugins.Clear();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Returns a collection of IDs for messages sent by the plugin (sent using <see cref="EnvironmentManager"/>.PostMessage with destination none, all or MIP)
        /// </summary>
        public override List<string> PluginDefinedMessageIds
        {
            // This class never adds to this list, so it is always empty.
            get { return _messageIdStrings;}
        }

        /// <summary>
        /// Returns a list of securityActions defined by this plugin
        /// </summary>
        public override List<SecurityAction> SecurityActions
        {
            // The setter discards the assigned value. The getter always returns the same list,
            // which this class never fills.
            get { return _securityActions; }
            set { }
        }

        /// <summary>
        /// The unique ID of the plugin
        /// </summary>
        public override Guid Id
        {
            // The platform identifies the plugin by this Guid, so changing it makes it a different
            // plugin.
            get { return MilestonePluginPluginId; }
        }

        /// <summary>
        /// The ID of a ItemNode object in the ItemNodes list that should be shared with other plugins
        /// </summary>
        public override Guid SharedNodeId
        {
            // Guid.Empty means no item node is shared.
            get { return Guid.Empty; }
        }

        /// <summary>
        /// The name of the plugin
        /// </summary>
        public override string Name
        {
            get { return "eyeUnify Plugin for Milestone"; }
        }

        /// <summary>
        /// The name of the plugin manufacturer
        /// </summary>
        public override string Manufacturer
        {
            get { return "briravia - a Valdetro Company"; }
        }

        /// <summary>
        /// The version of the plugin as a string
        /// </summary>
        public override string VersionString
        {
            get { return "1.0.0.0"; }
        }

        /// <summary>
        /// Gets the top level icon for the plugin part in the management client
        /// </summary>
        /// <remarks>Return null to avoid showing this plugin in the management client (which also means you will not have to support the UserControl)</remarks>
        public override Image Icon
        {
            // Not null, so per the remarks above the plugin appears in the management client and
            // must supply its user control.
            get { return _topTreeNodeImage; }
        }

        /// <summary>
        /// A collection of ItemNodes - where each ItemNode will be shown in the management client as that icons is selected in the task list
        /// </summary>
        public override List<ItemNode> ItemNodes
        {
            get
            {
                
                return _itemNodes;
            }
        }

        /// <summary>
        /// Specifies the Tab plugins that will be shown in the management client.
        /// </summary>
        public override System.Collections.Generic.ICollection<TabPlugin> TabPlugins
        {
            get
            {
               
                // Empty outside the Administration environment.
                return _tabPlugins;
            }
        }

        /// <summary>
        /// Returns a collection of ToolsOptionsDiaglogPlugin. These will appear as menu items under Tools->Options:s in the management client.
        /// </summary>
        public override List<ToolsOptionsDialogPlugin> ToolsOptionsDialogPlugins
        {
            
            // Filled only in the Administration environment.
            get { return _toolsOptionsDialogPlugins; }
        }

        /// <summary>
        /// Generates a user control object associated with the supplied objectId, or a general user control if objectId is Guid.Empty.
        /// </summary>
        /// <returns>The generated user control that will be shown in the management client.</returns>
        /// <remarks>
        /// If no item nodes are supplied by the plugin, a plugin icon will be shown in the top level in the management client.
        /// When this is selected, this method will be called with objectId set to Guid.Empty.
        /// If item nodes are supplied, each item node can be selected in the management client, and will let the user supply
        /// specific configuration for this plugin for different installations. In this scenario, this method will be called with
        /// the users selection of an item node as type and item id for the item node as objectId.
        /// </remarks>
        public override UserControl GenerateUserControl()
        {
            // Each call builds a new help page and replaces the stored reference. No id is passed
            // in, so every node shows the same page.
            _treeNodeInfoUserControl = new Admin.HelpPage();
            return _treeNodeInfoUserControl;
        }

        /// <summary>
        /// Indicates whether the user control (returned by <see cref="GenerateUserControl"/>) should fill the entire panel, or just the needed space.
        /// </summary>
        public override bool UserControlFillEntirePanel
        {
            get { return false; }
        }

        /// <summary>
        /// A collection of ViewItemPlugin defined for this integration plugin
        /// </summary>
        public override List<ViewItemPlugin> ViewItemPlugins
        {
            // Filled only in the Smart Client.
            get { return _viewItemPlugins; }
        }

        /// <summary>
        /// A collection of SettingsPanelPlugin defined for this integration plugin
        /// </summary>
        public override System.Collections.ObjectModel.Collection<SettingsPanelPlugin> SettingsPanelPlugins
        {
            // This class never adds to this list, so no settings panels are offered.
            get { return _settingsPanelPlugins; }
        }

        /// <summary>
        /// A collection of SidePanelPlugin defined for this integration plugin
        /// </summary>
        public override List<SidePanelPlugin> SidePanelPlugins
        {
            get { return _sidePanelPlugins; }
        }

        /// <summary>
        /// Returns a collection of WorkSpacePlugin
        /// </summary>
        public override List<WorkSpacePlugin> WorkSpacePlugins
        {
            get
            {
                return _workSpacePlugins;
            }
        }

        /// <summary>
        /// Returns a collection of ViewItemToolbarPlugin
        /// </summary>
        public override List<ViewItemToolbarPlugin> ViewItemToolbarPlugins
        {
            get
            {
               
                return _viewItemToolbarPlugins;
            }
        }

        /// <summary>
        /// Returns a collection of workSpaceToolbarPlugin
        /// </summary>
        public override List<WorkSpaceToolbarPlugin> WorkSpaceToolbarPlugins
        {
            get
            {
                return _workSpaceToolbarPlugins;
            }
        }

        /// <summary>
        /// Returns a collection of ViewLayout
        /// </summary>
        public override List<ViewLayout> ViewLayouts
        {
            get
            {
                return _viewLayouts;
            }
        }

        /// <summary>
        /// A collection of BackgroundPlugin defined for this integration plugin
        /// </summary>
        public override List<BackgroundPlugin> BackgroundPlugins
        {
            get { return _backgroundPlugins; }
        }
       
        #endregion
    }
}
