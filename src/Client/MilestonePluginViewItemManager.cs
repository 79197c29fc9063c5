using System;
using VideoOS.Platform.Client;

namespace MilestonePlugin.Client
{
    /// <summary>
    /// Handles the properties of one view item: SomeName, the name of the connection configuration it uses.
    /// </summary>
    public class MilestonePluginViewItemManager : ViewItemManager
    {
        private const string SomeNamePropertyKey = "SomeName";
        private string _someName;

        public MilestonePluginViewItemManager()
          : base("MilestonePluginViewItemManager")
        {
        }

        /// <summary>
        /// Raised when a property changes; the view item reloads on it.
        /// </summary>
        public event EventHandler PropertyChangedEvent;

        public string SomeName
        {
            get { return _someName; }
            set
            {
                _someName = value;
                SetProperty(SomeNamePropertyKey, value);
                SaveProperties();
                PropertyChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void PropertiesLoaded()
        {
            _someName = GetProperty(SomeNamePropertyKey);
        }

        public override ViewItemWpfUserControl GenerateViewItemWpfUserControl()
        {
            return new MilestonePluginViewItemWpfUserControl(this);
        }

        public override PropertiesWpfUserControl GeneratePropertiesWpfUserControl()
        {
            return new MilestonePluginPropertiesWpfUserControl(this);
        }
    }
}
