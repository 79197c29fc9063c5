/*
 * WinForms editor for one connection configuration. The constructor lays out four labelled text
 * boxes. FillContent copies an Item's Name and its URL, User and Password properties into them,
 * and UpdateItem writes the boxes back into that Item. The item manager calls FillContent when an
 * item is chosen and UpdateItem just before saving, so edits reach the item only on Save.
 */
using System.Windows.Forms;
using VideoOS.Platform;

namespace MilestonePlugin.Admin
{
    /// <summary>
    /// Detail control of a connection configuration: Name, URL, User and Password.
    /// </summary>
    public class MilestonePluginUserControl : UserControl
    {
        private TextBox _nameTextBox = new TextBox { Name = "nameTextBox" };
        private TextBox _urlTextBox = new TextBox { Name = "urlTextBox" };
        private TextBox _userTextBox = new TextBox { Name = "userTextBox" };
        /// <summary>
        /// The password is shown masked while it is typed.
        /// </summary>
        private TextBox _passwordTextBox = new TextBox { Name = "passwordTextBox", UseSystemPasswordChar = true };

        public MilestonePluginUserControl()
        {
            // With two columns, each AddRow call fills one row, label first and text box second,
            // in the order of the calls.
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true };
            AddRow(table, "Name:", _nameTextBox);
            AddRow(table, "URL:", _urlTextBox);
            AddRow(table, "User:", _userTextBox);
            AddRow(table, "Password:", _passwordTextBox);
            Controls.Add(table);
        }

        private static void AddRow(TableLayoutPanel table, string label, TextBox textBox)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            textBox.Width = 300;
            table.Controls.Add(textBox);
        }

        internal void FillContent(Item item)
        {
            // A key that is missing leaves the string null, and a TextBox shows null as empty, so
            // an item that was never saved from this control shows blank fields.
            item.Properties.TryGetValue("URL", out string url);
            item.Properties.TryGetValue("User", out string user);
            item.Properties.TryGetValue("Password", out string password);
            _nameTextBox.Text = item.Name;
            _urlTextBox.Text = url;
            _userTextBox.Text = user;
            _passwordTextBox.Text = password;
        }

        internal void UpdateItem(Item item)
        {
            item.Name = _nameTextBox.Text;
            // The indexer adds a missing key and overwrites an existing one, so an item gets all
            // three properties on its first save.
            item.Properties["URL"] = _urlTextBox.Text;
            item.Properties["User"] = _userTextBox.Text;
            item.Properties["Password"] = _passwordTextBox.Text;
        }
    }
}
