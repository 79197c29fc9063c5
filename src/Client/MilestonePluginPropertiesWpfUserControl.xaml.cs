using System.Windows.Controls;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace MilestonePlugin.Client
{
    /// <summary>
    /// Properties of a view item: the connection configuration it uses, chosen by name.
    /// </summary>
    public partial class MilestonePluginPropertiesWpfUserControl : PropertiesWpfUserControl
    {
        private MilestonePluginViewItemManager _viewItemManager;

        public MilestonePluginPropertiesWpfUserControl(MilestonePluginViewItemManager viewItemManager)
        {
            _viewItemManager = viewItemManager;
            InitializeComponent();
        }

        public override void Init()
        {
            foreach (Item item in Configuration.Instance.GetItemConfigurations(MilestonePluginDefinition.MilestonePluginPluginId, null, MilestonePluginDefinition.MilestonePluginKind))
            {
                _configurationComboBox.Items.Add(item.Name);
            }
            _configurationComboBox.SelectedItem = _viewItemManager.SomeName;
            // Attached after the current name is shown, so that only the user's choice sets SomeName.
            _configurationComboBox.SelectionChanged += ConfigurationComboBox_SelectionChanged;
        }

        private void ConfigurationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewItemManager.SomeName = (string)_configurationComboBox.SelectedItem;
        }
    }
}
