// Stand-in of the video-management host's SDK (assembly VideoOS.Platform): the Smart Client's plug-in
// parts. View items, their managers and their WPF controls, the view layout, the client theme, and bare
// types of the plug-in kinds that the project only lists.
using System;
using System.Collections.Generic;
using System.Drawing;
using UserControl = System.Windows.Controls.UserControl;

namespace VideoOS.Platform.Client
{
    public abstract class ViewItemPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract Image Icon { get; }
        public abstract ViewItemManager GenerateViewItemManager();
    }

    /// <summary>
    /// One view item in a view: it keeps the item's properties and creates its controls.
    /// </summary>
    public abstract class ViewItemManager
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        protected ViewItemManager(string type)
        {
        }

        public string GetProperty(string key)
        {
            _properties.TryGetValue(key, out string value);
            return value;
        }

        public void SetProperty(string key, string value)
        {
            _properties[key] = value;
        }

        /// <summary>
        /// The host stores the properties with the view; here they stay in memory with the manager.
        /// </summary>
        public void SaveProperties()
        {
        }

        /// <summary>
        /// Called by the host once the view item's properties are loaded.
        /// </summary>
        public virtual void PropertiesLoaded()
        {
        }

        public abstract ViewItemWpfUserControl GenerateViewItemWpfUserControl();

        public virtual PropertiesWpfUserControl GeneratePropertiesWpfUserControl()
        {
            return null;
        }
    }

    /// <summary>
    /// The content of a view item, with the header that the host draws selected or not.
    /// </summary>
    public class ViewItemWpfUserControl : UserControl
    {
        public event EventHandler ClickEvent;
        public event EventHandler DoubleClickEvent;

        public virtual void Init()
        {
        }

        public virtual void Close()
        {
        }

        public virtual void Print()
        {
        }

        public void Print(string title, string text)
        {
        }

        public virtual bool Maximizable
        {
            get { return false; }
        }

        public virtual bool Selectable
        {
            get { return false; }
        }

        public virtual bool Selected { get; set; }

        /// <summary>
        /// Tells the host that the item was clicked: the host selects it.
        /// </summary>
        public void FireClickEvent()
        {
            Selected = true;
        }

        /// <summary>
        /// Tells the host that the item was double-clicked.
        /// </summary>
        public void FireDoubleClickEvent()
        {
        }
    }

    /// <summary>
    /// The control that the host shows for a view item's properties.
    /// </summary>
    public class PropertiesWpfUserControl : UserControl
    {
        public virtual void Init()
        {
        }

        public virtual void Close()
        {
        }
    }

    public abstract class ViewLayout
    {
        public abstract Image Icon { get; set; }
        public abstract Rectangle[] Rectangles { get; set; }
        public abstract Guid Id { get; set; }
        public abstract string DisplayName { get; set; }
    }

    public class ClientControl
    {
        public static ClientControl Instance { get; } = new ClientControl();

        public Theme Theme { get; } = new Theme();
    }

    /// <summary>
    /// The colours of the Smart Client's current theme.
    /// </summary>
    public class Theme
    {
        public Color ViewItemHeaderColor { get; set; } = Color.FromArgb(0x30, 0x31, 0x31);
        public Color ViewItemHeaderTextColor { get; set; } = Color.White;
        public Color ViewItemSelectedHeaderColor { get; set; } = Color.FromArgb(0xba, 0x0a, 0x0e);
        public Color ViewItemSelectedHeaderTextColor { get; set; } = Color.White;
    }

    public abstract class SidePanelPlugin { }

    public abstract class SettingsPanelPlugin { }

    public abstract class WorkSpacePlugin { }

    public abstract class ViewItemToolbarPlugin { }

    public abstract class WorkSpaceToolbarPlugin { }
}
