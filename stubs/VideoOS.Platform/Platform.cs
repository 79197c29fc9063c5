// Stand-in of the video-management host's SDK (assembly VideoOS.Platform): only the members that the
// plug-in calls or overrides. The plug-in definition, item nodes, the environment that delivers messages
// to receivers, and the configuration items, which are kept in one JSON file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using UserControl = System.Windows.Forms.UserControl;
using Newtonsoft.Json;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    /// <summary>
    /// The class that the host loads from a plug-in and asks for its parts.
    /// </summary>
    public abstract class PluginDefinition
    {
        public abstract void Init();
        public abstract void Close();
        public abstract List<string> PluginDefinedMessageIds { get; }
        public abstract List<SecurityAction> SecurityActions { get; set; }
        public abstract Guid Id { get; }
        public abstract Guid SharedNodeId { get; }
        public abstract string Name { get; }
        public abstract string Manufacturer { get; }
        public abstract string VersionString { get; }
        public abstract Image Icon { get; }
        public abstract List<ItemNode> ItemNodes { get; }
        public abstract ICollection<TabPlugin> TabPlugins { get; }
        public abstract List<ToolsOptionsDialogPlugin> ToolsOptionsDialogPlugins { get; }
        public abstract UserControl GenerateUserControl();
        public abstract bool UserControlFillEntirePanel { get; }
        public abstract List<ViewItemPlugin> ViewItemPlugins { get; }
        public abstract Collection<SettingsPanelPlugin> SettingsPanelPlugins { get; }
        public abstract List<SidePanelPlugin> SidePanelPlugins { get; }
        public abstract List<WorkSpacePlugin> WorkSpacePlugins { get; }
        public abstract List<ViewItemToolbarPlugin> ViewItemToolbarPlugins { get; }
        public abstract List<WorkSpaceToolbarPlugin> WorkSpaceToolbarPlugins { get; }
        public abstract List<ViewLayout> ViewLayouts { get; }
        public abstract List<BackgroundPlugin> BackgroundPlugins { get; }
    }

    /// <summary>
    /// A node of configuration items in the Management Client; the host drives its items through the ItemManager.
    /// </summary>
    public class ItemNode
    {
        public ItemNode(Guid kind, Guid parentKind, string name, Image image, string namePlural, Image imagePlural,
            Category category, bool includeInExport, ItemsAllowed itemsAllowed, ItemManager itemManager, List<ItemNode> childItemNodes)
        {
            Kind = kind;
            ItemManager = itemManager;
        }

        /// <summary>
        /// The kind of the node's items: the host creates new items of this kind.
        /// </summary>
        public Guid Kind { get; }

        public ItemManager ItemManager { get; }
    }

    public enum Category { Hidden }

    public enum ItemsAllowed { Many }

    public class SecurityAction { }

    public enum EnvironmentType { SmartClient, Administration }

    /// <summary>
    /// The host's environment: which client runs, and the delivery of messages to registered receivers.
    /// </summary>
    public class EnvironmentManager
    {
        private readonly List<Tuple<MessageReceiver, MessageIdFilter>> _receivers = new List<Tuple<MessageReceiver, MessageIdFilter>>();

        public static EnvironmentManager Instance { get; } = new EnvironmentManager();

        /// <summary>
        /// Set by the host before it initializes the plug-ins.
        /// </summary>
        public EnvironmentType EnvironmentType { get; set; }

        /// <summary>
        /// Registers a receiver for the messages that pass the filter; the returned handle unregisters it.
        /// </summary>
        public object RegisterReceiver(MessageReceiver receiver, MessageIdFilter filter)
        {
            var registration = Tuple.Create(receiver, filter);
            lock (_receivers)
            {
                _receivers.Add(registration);
            }
            return registration;
        }

        public void UnRegisterReceiver(object handle)
        {
            lock (_receivers)
            {
                _receivers.RemoveAll(r => ReferenceEquals(r, handle));
            }
        }

        /// <summary>
        /// Delivers the message to every receiver whose filter names its id.
        /// </summary>
        public void PostMessage(Message message)
        {
            Tuple<MessageReceiver, MessageIdFilter>[] receivers;
            lock (_receivers)
            {
                receivers = _receivers.FindAll(r => r.Item2.MessageId == message.MessageId).ToArray();
            }
            foreach (var receiver in receivers)
            {
                receiver.Item1(message, null, null);
            }
        }
    }

    /// <summary>
    /// The configuration items of the plug-ins, kept in one JSON file (path in PLATFORM_CONFIGURATION,
    /// by default configuration.json in the working directory), so that every client run finds them.
    /// </summary>
    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        private static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("PLATFORM_CONFIGURATION") ?? "configuration.json"; }
        }

        /// <summary>
        /// The items of one kind that a plug-in has saved, in the order of their first save.
        /// </summary>
        public List<Item> GetItemConfigurations(Guid pluginId, Item parentItem, Guid kind)
        {
            Load().TryGetValue(pluginId, out List<Item> items);
            return items == null ? new List<Item>() : items.FindAll(i => i.FQID.Kind == kind);
        }

        public void SaveItemConfiguration(Guid pluginId, Item item)
        {
            var all = Load();
            if (!all.TryGetValue(pluginId, out List<Item> items))
            {
                all[pluginId] = items = new List<Item>();
            }
            int index = items.FindIndex(i => i.FQID.ObjectId == item.FQID.ObjectId);
            if (index < 0)
            {
                items.Add(item);
            }
            else
            {
                items[index] = item;
            }
            Store(all);
        }

        public void DeleteItemConfiguration(Guid pluginId, Item item)
        {
            var all = Load();
            if (all.TryGetValue(pluginId, out List<Item> items))
            {
                items.RemoveAll(i => i.FQID.ObjectId == item.FQID.ObjectId);
            }
            Store(all);
        }

        private static Dictionary<Guid, List<Item>> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<Guid, List<Item>>>(File.ReadAllText(FilePath))
                : new Dictionary<Guid, List<Item>>();
        }

        private static void Store(Dictionary<Guid, List<Item>> all)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(all, Formatting.Indented));
            EnvironmentManager.Instance.PostMessage(new Message(MessageId.Server.ConfigurationChangedIndication));
        }
    }

    /// <summary>
    /// A configuration item: its identity, its name and its properties.
    /// </summary>
    public class Item
    {
        public FQID FQID { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// The identity of an item: its own id and its kind.
    /// </summary>
    public class FQID
    {
        public Guid ObjectId { get; set; }
        public Guid Kind { get; set; }
    }
}
