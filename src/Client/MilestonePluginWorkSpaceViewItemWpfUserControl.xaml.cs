/*
 * Loads the plugin's connection settings, logs in through the client from
 * UnifyClient.GetInstance(), and then shows the selected wall's windows as clickable tiles, with
 * button rows for layouts, commands and sources. Control moves from the constructor or Reload to
 * LoadConfiguration, then TryLogin, then LoginCallback, then UpdateUnifyData. UpdateUnifyData
 * fetches every list on a background STA thread and hands drawing back to the UI thread through
 * the dispatcher. The list fields and the two selections are written by worker threads and read by
 * the UI-thread handlers. Opening a layout, clearing the wall, placing a source in a window,
 * reloading or switching tabs all end in Reload, which runs the whole chain again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace MilestonePlugin.Client
{
    // Handles WPF user control in Workspace
    public partial class MilestonePluginWorkSpaceViewItemWpfUserControl : ViewItemWpfUserControl
    {
        /// <summary>
        /// Filled by UpdateUnifyData on a worker thread and null until the first successful fetch;
        /// the drawing and click code on the UI thread reads them.
        /// </summary>
        private List<Wall> walls;
        private List<Layout> layouts;
        private List<Screen> screens;
        private List<ExtendedSource> sources;
        private List<sendCommand> sendCommands;
        /// <summary>
        /// Holds only the windows of selectedWall, and is replaced both by a full update and by a
        /// wall change in the combo box.
        /// </summary>
        private List<ExtendedWindow> windows;
        /// <summary>
        /// Survives reloads while the refreshed wall list still contains its id.
        /// </summary>
        private Wall selectedWall = null;
        private ExtendedSource selectedSource = null;
        private UnifyClient unifyClient = UnifyClient.GetInstance();
        /// <summary>
        /// While true, nearly every step shows a blocking message box, which pauses that thread
        /// until it is dismissed.
        /// </summary>
        private bool debug = true;

        // Handles creation of WPF user control in Workspace
        public MilestonePluginWorkSpaceViewItemWpfUserControl()
        {
            InitializeComponent();
            _ReloadBtn.Click += _ReloadBtn_Click;

            _tabControl.SelectionChanged += TabControl_SelectionChanged;

            // Settings must be applied before the login so that the client has a URL and
            // credentials to use.
            LoadConfiguration();
            TryLogin();
        }

        private void Reload()
        {
            if (debug)
                MessageBox.Show("Reload");
            LoadConfiguration();
            TryLogin();
        }

        private void LoadConfiguration()
        {
            // Only the first item named "eyeUnify" is applied. If no item has that name, the
            // client keeps whatever URL and login it already had.
            List<Item> config = Configuration.Instance.GetItemConfigurations(MilestonePluginDefinition.MilestonePluginPluginId, null, MilestonePluginDefinition.MilestonePluginKind);
            if (config.Any())
            {
                foreach (Item item in config)
                {
                    if (item.Name == "eyeUnify")
                    {
                        // TryGetValue leaves a missing property as null, and that null is passed
                        // on to the client unchanged.
                        item.Properties.TryGetValue("URL", out string url);
                        item.Properties.TryGetValue("User", out string user);
                        item.Properties.TryGetValue("Password", out string password);

                        unifyClient.SetURL(url);
                        unifyClient.SetLogin(user, password);
                        return;
                    }
                }
            }
        }

        private void TryLogin()
        {
            if (debug)
                MessageBox.Show("TryLogin");
            // LoginCallback routes its UI writes through the dispatcher, so it works whichever
            // thread the client calls it on.
            unifyClient.Login(LoginCallback, null, null);
        }

        private void LoginCallback(Boolean success)
        {
            if (success)
            {
                if (debug)
                    MessageBox.Show("LoginSucces");
                // UpdateUnifyData only starts a thread, so the error text is cleared as soon as
                // the fetch starts, before it finishes.
                UpdateUnifyData();
                _errorTextBlock.Dispatcher.Invoke(() => _errorTextBlock.Text = "");
                return;
            }
            _errorTextBlock.Dispatcher.Invoke(() => _errorTextBlock.Text = "Connection Error");
        }

        private void UpdateUnifyData()
        {
            if (debug)
                MessageBox.Show("UpdateUnifyData");
            // The network calls run off the UI thread. Each UI change inside this thread goes
            // through a Dispatcher.Invoke, which blocks the worker until that change is done.
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        walls = unifyClient.GetWalls().ToList();
                        // Without a wall there is nothing to show.
                        if (walls.Count == 0)
                        {
                            _errorTextBlock.Dispatcher.Invoke(() => _errorTextBlock.Text = "No Wall");
                            return;
                        }
                        // Keeps the current wall if the refreshed list holds its id, otherwise falls
                        // back to the first wall.
                        selectedWall = walls.Find(w => w.id == selectedWall?.id) ?? walls[0];

                        // The window list is fetched last because it needs the wall id resolved
                        // just above.
                        layouts = unifyClient.GetLayouts().ToList();
                        screens = unifyClient.GetScreens().ToList();
                        sources = unifyClient.GetExtendedSources().ToList();
                        sendCommands = unifyClient.GetSendCommands().ToList();
                        windows = unifyClient.GetWindows(selectedWall.id).ToList();
                    }
                    catch (Exception)
                    {
                        // After a failure, lists fetched before the exception keep their new
                        // values and the rest keep their old ones, and nothing is redrawn.
                        _errorTextBlock.Dispatcher.Invoke(() => _errorTextBlock.Text = "Connection Error");
                        return;
                    }

                    // The first source is picked only when nothing is selected yet; an earlier
                    // choice is left as it is.
                    if (selectedSource == null && sources.Count > 0)
                        selectedSource = sources[0];

                    Dispatcher.Invoke(() => DrawDynamicContent());
                }));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void DrawDynamicContent()
        {
            if (debug)
                MessageBox.Show("SetupDynamicContent");
            // Each button row and the combo box are rebuilt first. The window drawing is queued at
            // ApplicationIdle priority, below input and rendering work.
            InitializeButtonRows();
            FillWallSelectBox();
            _WindowCanvas.Dispatcher.Invoke(() =>
            {
                if (debug)
                    MessageBox.Show("CanvasDisp");
                DrawWindows();
            }
            ,System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void FillWallSelectBox()
        {
            // Detaching first keeps the clearing and repeated fills from raising the handler.
            comboBox.SelectionChanged -= ComboBox_SelectionChanged;
            // Clearing and refilling the box on every reload keeps the entries in step with the
            // freshly fetched wall list.
            comboBox.Items.Clear();

            foreach (Wall wall in walls)
            {
                ComboBoxItem cbItem = new ComboBoxItem()
                {
                    Content = wall.name,
                    Tag = wall
                };

                comboBox.Items.Add(cbItem);
            }

            comboBox.SelectionChanged += ComboBox_SelectionChanged;
            // Selecting the current wall raises ComboBox_SelectionChanged, which redraws its
            // windows.
            comboBox.SelectedIndex = walls.IndexOf(selectedWall);
        }

        private void DrawWindows()
        {
            // Forcing layout, measure and arrange first makes ActualWidth and ActualHeight hold
            // current values before the tiles are scaled.
            UpdateLayout();
            _WindowCanvas.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            _WindowCanvas.Arrange(new Rect(0, 0, _WindowCanvas.DesiredSize.Width, _WindowCanvas.DesiredSize.Height));
            double width = _WindowCanvas.ActualWidth;
            double height = _WindowCanvas.ActualHeight;

            if (debug)
                MessageBox.Show("Draw Windows");
            // The old tiles are removed before the size check, so a wall with a zero size ends up
            // with an empty canvas.
            CleanWindows();
            if (debug)
                MessageBox.Show("Clean Windows");

            Size size = GetSize(screens);
            // A wall without a size has no geometry to scale against.
            if (size.Width == 0 || size.Height == 0)
                return;

            foreach (ExtendedWindow w in windows)
            {
                // Wall coordinates are scaled to the canvas. For example, with a 3840×1080 wall, a
                // 960×270 canvas and a window at x=1920 with width 1920, the tile gets x=480 and
                // width 480.
                double windowX = (w.pos.x / size.Width) * width;
                double windowY = (w.pos.y / size.Height) * height;
                double windowWidth = (w.pos.width / size.Width) * width;
                double windowHeight = (w.pos.height / size.Height) * height;

                CreateWindow(windowX, windowY, windowWidth, windowHeight, w);
            }
        }

        /// <summary>
        /// Builds one tile: a Border wrapping a Canvas tagged with its window, so the click handler
        /// can recover the window. The 2-pixel border adds 4 pixels to each outer dimension.
        /// </summary>
        public void CreateWindow(double x, double y, double width, double height, ExtendedWindow w)
        {
            Border border = new Border()
            {
                BorderBrush = ColorPallete.mainColorBrush,
                BorderThickness = new Thickness(2)
            };

            Canvas canvas = new Canvas()
            {
                Background = ColorPallete.mainColorLightBrush,
                Height = height,
                Width = width,
                Tag = w,
                Margin = new Thickness(0),


            };

            TextBlock txtView = new TextBlock()
            {
                Text = w.name,
                Foreground = ColorPallete.mainColorSuperLightBrush,
                Margin = new Thickness(3)
            };

            border.Child = canvas;
            canvas.Children.Add(txtView);
            canvas.MouseLeftButtonDown += this.NewCanvas_MouseLeftButtonDown;
            // Position is set on the border because the border, not the inner canvas, is the child
            // of _WindowCanvas.
            Canvas.SetTop(border, y);
            Canvas.SetLeft(border, x);
            _WindowCanvas.Children.Add(border);
        }
        /// <summary>
        /// An "area" wall uses its stored area size. Any other wall uses the extent from the
        /// origin: the largest executor offset plus its screen's size. For example, executors at
        /// (0,0) and (1920,0) with 1920×1080 screens give 3840×1080.
        /// </summary>
        private Size GetSize(List<Screen> screens)
        {
            Size size = new Size()
            {
                Width = 0,
                Height = 0
            };

            if ("area".Equals(selectedWall.type))
            {
                size.Width = selectedWall.areaWidth;
                size.Height = selectedWall.areaHeight;
            }
            else
            {
                foreach (Executor e in selectedWall.executors)
                {
                    // Executors whose screen id is not in the list are skipped, and a wall with no
                    // matching executors gives 0×0.
                    Screen s = screens.Find(sc => sc.id.Equals(e.screenId));
                    if (s != null)
                    {
                        int x = e.x + s.width;
                        int y = e.y + s.height;

                        if (size.Width < x)
                            size.Width = x;

                        if (size.Height < y)
                            size.Height = y;
                    }
                }
            }

            return size;
        }

        private void CleanWindows()
        {
            _WindowCanvas.Children.Clear();
        }

        private void InitializeButtonRows()
        {
            if (debug)
                MessageBox.Show("InitialiseButtonRows");
            // Each row builder clears its panel first, so repeated reloads replace the buttons
            // instead of adding to them.
            CreateLayoutButtonRow();
            CreateSendCommandButtonRow();
            CreateSourceButtonRow();
        }

        private void CreateSourceButtonRow()
        {
            _SourcePanel.Children.Clear();
            for (int i = 0; i < sources.Count;i++)
            {
                Button button = new Button()
                {
                    Content = sources[i].name,
                    Tag = sources[i],
                    Background = ColorPallete.mainColorBrush,
                    Foreground = ColorPallete.grayColorBrush,
                    Margin = new Thickness(5, 2, 5, 2)
                };
                // The selected source is found by reference comparison, so only the identical
                // object gets the red border.
                if (sources[i] == selectedSource)
                {
                    button.BorderBrush = ColorPallete.redColorBrush;
                    button.BorderThickness = new Thickness(2);
                }
                // Clicks only change the local selection; the chosen source is used later when a
                // window tile is clicked.
                button.Click += (s, e) => { OnSourceButtonClick(s, e); };

                _SourcePanel.Children.Add(button);
            }
        }

        private void CreateLayoutButtonRow()
        {
            _LayoutPanel.Children.Clear();
            for (int i = 0; i < layouts.Count; i++)
            {
                Button button = new Button()
                {
                    Content = layouts[i].name,
                    Tag = layouts[i],
                    Background = ColorPallete.mainColorBrush,
                    Foreground = ColorPallete.grayColorBrush,
                    Margin = new Thickness(5, 2, 5, 2)
                };
                button.Click += (s, e) => { OnLayoutButtonClick(s, e); };

                _LayoutPanel.Children.Add(button);
            }
        }

        private void CreateSendCommandButtonRow()
        {
            
            _SendCommandPanel.Children.Clear();
            for (int i = 0; i < sendCommands.Count; i++)
            {
                Button button = new Button()
                {
                    Content = sendCommands[i].name,
                    Tag = sendCommands[i],
                    Background = ColorPallete.mainColorBrush,
                    Foreground = ColorPallete.grayColorBrush,
                    Margin = new Thickness(5, 2, 5, 2)
                };
                button.Click += (s, e) => { OnSendcommandButtonClick(s, e); };

                _SendCommandPanel.Children.Add(button);
            }

        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that bubbles up from nested selectors such as the
            // wall combo box. Checking the source keeps those events from triggering a reload.
            if (e.Source is TabControl)
            {
                Reload();
            }
        }

        /// <summary>
        /// Places the selected source into the clicked window on the selected wall and then reloads
        /// to show the result. It returns early when either selection is missing.
        /// </summary>
        private void NewCanvas_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (selectedSource == null || selectedWall == null)
                return;

            // The sender is the inner tile canvas created in CreateWindow, whose Tag holds its
            // window.
            ExtendedWindow window = (ExtendedWindow)(sender as Canvas).Tag;
            if (window == null)
                return;

            try
            {
                unifyClient.ReplaceWindow(selectedSource, window, selectedWall);
            }
            catch (Exception)
            {
                // This handler runs on the UI thread, so the text block can be set directly
                // without the dispatcher.
                _errorTextBlock.Text = "Connection Error";
                return;
            }
            Reload();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (debug) 
                MessageBox.Show("ComboBoxSelectionChange started");
            try
            {
                // When no item is selected the cast throws, the exception is swallowed and
                // selectedWall keeps its previous value.
                selectedWall = (Wall)((ComboBoxItem)comboBox.SelectedItem).Tag;
            }
            catch { }
            
            if (debug) 
                MessageBox.Show("selectedWallChanged");
            // Only the window list is fetched for the new wall; the other lists and the button
            // rows stay as they are.
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    if (debug)
                        MessageBox.Show("ComboBoxSelectionChange Thread started");
                    try
                    {
                        windows = unifyClient.GetWindows(selectedWall.id).ToList();
                    }
                    catch (Exception)
                    {
                        _errorTextBlock.Dispatcher.Invoke(() => _errorTextBlock.Text = "Connection Error");
                        return;
                    }
                    // Drawing is queued at Loaded priority on the canvas's dispatcher, because the
                    // tiles are WPF elements that must be created on the UI thread.
                    _WindowCanvas.Dispatcher.Invoke(() => 
                    {
                        if (debug) 
                            MessageBox.Show("ComboBoxSelectionChange Dispatcher started");
                        DrawWindows();
                    },System.Windows.Threading.DispatcherPriority.Loaded);
                }));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void _ReloadBtn_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void OnSourceButtonClick(object s, RoutedEventArgs e)
        {
            // Every source button loses its border before the clicked one is marked, so at most
            // one button stays highlighted.
            foreach (Button b in _SourcePanel.Children)
            {
                b.BorderThickness = new Thickness(0);
            }
            selectedSource = (ExtendedSource)((Button)s).Tag;
            ((Button)s).BorderBrush = ColorPallete.redColorBrush;
            ((Button)s).BorderThickness = new Thickness(2);
        }

        private void OnLayoutButtonClick(object sender, EventArgs e)
        {
            Layout layout = (Layout)((Button)sender).Tag;
            try
            {
                // The layout is applied to the current wall together with the fetched screen list,
                // and a full reload follows only if the call succeeds.
                unifyClient.OpenLayout(layout, selectedWall, screens);
            }
            catch (Exception)
            {
                _errorTextBlock.Text = "Connection Error";
                return;
            }
            Reload();
        }

        /// <summary>
        /// Sends the command tagged on the clicked button. No reload follows, and a failure only
        /// shows the error text.
        /// </summary>
        private void OnSendcommandButtonClick(object sender, EventArgs e)
        {

            sendCommand sendCommand = (sendCommand)((Button)sender).Tag;
            MessageBox.Show("hi");
            MessageBox.Show(sendCommand.name + "hi");
            try
            {
                unifyClient.SendsendCommand(sendCommand);
            }
            catch (Exception)
            {
                _errorTextBlock.Text = "Connection Error";
            }
        }

        /// <summary>
        /// Passes the click on to the view item framework through the base class's FireClickEvent.
        /// </summary>
        private void ViewItemWpfUserControl_ClickEvent(object sender, EventArgs e)
        {
            FireClickEvent();
        }

        /// <summary>
        /// Passes the double-click on to the view item framework through the base class's
        /// FireDoubleClickEvent.
        /// </summary>
        private void ViewItemWpfUserControl_DoubleClickEvent(object sender, EventArgs e)
        {
            FireDoubleClickEvent();
        }

        /// <summary>
        /// Clears the selected wall using the fetched screen list and then reloads; on failure it
        /// keeps the current view and shows the error text.
        /// </summary>
        private void _ClearWallBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                unifyClient.clearWall(selectedWall, screens);
            }
            catch (Exception)
            {
                _errorTextBlock.Text = "Connection Error";
                return;
            }
            Reload();
        }
    }
}
