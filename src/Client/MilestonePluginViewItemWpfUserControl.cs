/*
 * Hosts a Smart Client view item that drives a video wall on a remote server through a client
 * object that holds the login settings. It first finds the plugin configuration item whose name
 * matches the view item's name and reads its connection settings. It then logs in, checks the
 * license level and loads walls, layouts, screens, sources, send commands and the selected wall's
 * windows. The load runs on a background STA thread that replaces the list fields and then hands
 * drawing to the UI thread through the dispatcher, so all drawing code relies on a finished load.
 * The selected tab decides which button row or source tree is rebuilt, and a canvas shows the
 * wall's windows scaled to fit. User actions call the server and then usually Reload, which logs
 * in again so that the refresh follows from the login callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using System.Runtime.InteropServices;

namespace MilestonePlugin.Client
{
    /// <summary>
    /// User control containing the display part of a View Item. This also includes the header that is shown above the
    /// content in the View. If the View Item is maximized, the header is no more visible.
    /// Since Smart Client is based on WPF, this user control is also written in WPF. The
    /// visual part of this user control is defined in the accompanying XAML file.
    /// </summary>
    public partial class MilestonePluginViewItemWpfUserControl : ViewItemWpfUserControl
    {
        /// <summary>
        /// Supplies the configuration name shown in the header and used for the settings lookup,
        /// and raises the property change that triggers a reload.
        /// </summary>
        private MilestonePluginViewItemManager _viewItemManager;
        /// <summary>
        /// Handles returned by RegisterReceiver in Init; Close passes them back to
        /// UnRegisterReceiver and resets them to null.
        /// </summary>
        private object _themeChangedReceiver = null;
        private object _configChangedReceiver = null;

        /// <summary>
        /// Every server call goes through this client, so the URL and login set on it by
        /// LoadConfiguration apply to all later requests.
        /// </summary>
        private UnifyClient unifyClient = UnifyClient.GetInstance();
        /// <summary>
        /// These lists are replaced as a whole by the background load and read on the UI thread
        /// while drawing; they stay null until the first load has finished.
        /// </summary>
        private List<Wall> walls;
        private List<Layout> layouts;
        private List<Screen> screens;
        private List<ExtendedSource> sources;
        private List<sendCommand> sendCommands;

        /// <summary>
        /// Holds only the selected wall's windows; it is refetched by the full load and again
        /// whenever another wall is chosen in the combo box.
        /// </summary>
        private List<ExtendedWindow> windows;
        /// <summary>
        /// The sources that the folder tree was last built from, as one text.
        /// </summary>
        private String treeSources = null;

        /// <summary>
        /// Kept across reloads so the chosen wall survives a refresh; the load falls back to the
        /// first wall only while this is still null.
        /// </summary>
        private Wall selectedWall = null;
        /// <summary>
        /// Id of the source picked in the tree; a click on a window sends this source there, and a
        /// tree rebuild uses it to reselect the leaf and expand its folders.
        /// </summary>
        private String selectedSourceId = null;
        /// <summary>
        /// When true, the main steps trace their names through OutputDebugString.
        /// </summary>
        bool debug = false;

        /// <summary>
        /// Result of the license check in LoginCallback; while false, loading, drawing, wall
        /// filling and window drawing all return early.
        /// </summary>
        private bool license = true;
        /// <summary>
        /// Long text behind the short label in the header; a click on the label writes it to debug
        /// output, and it is null when there is no error.
        /// </summary>
        private String error = null;

        /// <summary>
        /// Win32 call that writes a string to an attached debugger or a debug output viewer.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern void OutputDebugString(string message);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="viewItemManager"></param>

        public MilestonePluginViewItemWpfUserControl(MilestonePluginViewItemManager viewItemManager)
        {
            _viewItemManager = viewItemManager;
            // The named XAML elements exist only after InitializeComponent, so it has to run
            // before the header text and handlers are set.
            InitializeComponent();
            this._nameTextBlock.Text = _viewItemManager.SomeName;

            this._ReloadBtn.Click += _ReloadBtn_Click;

            // Tab switches trigger a full reload, so the newly visible tab is rebuilt from fresh
            // data.
            this._tabControl.SelectionChanged += this.TabControl_SelectionChanged;
            this._errorTextBlock.MouseDown += this._errorTextBlock_MouseDown;

            // The login is attempted only when a matching configuration item was found; otherwise
            // LoadConfiguration has already put the reason in the header.
            if (LoadConfiguration())
            {
                TryLogin();
            }

            // The header colors depend on Selected, which the platform can change later through
            // the overridden property, which then recolors again.
            SetHeaderColors();
        }

        private void _errorTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (error != null)
            {
                // Only a single left click sends the stored detail to debug output; the header
                // itself shows just the short label.
                if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
                {
                    OutputDebugString(error);
                }
            }
        }

        /// <summary>
        /// Shows a failed controller request in the header, with the usual connection error as its detail.
        /// </summary>
        /// <param name="e"></param>
        private void ShowConnectionError(Exception e)
        {
            // The exception text goes to debug output while the header gets a fixed message;
            // Dispatcher.Invoke lets this be called from the background load threads as well as
            // the UI thread.
            OutputDebugString(e.Message);
            _errorTextBlock.Dispatcher.Invoke(delegate ()
            {
                _errorTextBlock.Text = "Error";
                error = "Connection error. Please check the plugin configuration and reload";
            });
        }

        /// <summary>
        /// Each reload re-reads the configuration and logs in again if a matching item was found.
        /// The data refresh and redraw follow from the login callback.
        /// </summary>
        private void Reload()
        {
            if (debug)       {
                OutputDebugString("Reload");
            }
            if (LoadConfiguration())
            {
                TryLogin();
            }
        }

        /// <summary>
        /// Load Milestone Configuration
        /// </summary>
        private bool LoadConfiguration()
        {
            // A missing or empty name cannot match any configuration item, so the lookup is
            // skipped and false stops the login.
            if(_viewItemManager.SomeName == null || "".Equals(_viewItemManager.SomeName))
            {
                _errorTextBlock.Dispatcher.Invoke(delegate ()
                {
                    _errorTextBlock.Text = "No ID";
                    error = "No configuration id selected";
                });
                return false;
            }

            // Fetches every configuration item of this plugin's kind; the loop below takes the
            // first whose Name equals the view item's name, so with duplicate names the later ones
            // are ignored.
            List<Item> items = Configuration.Instance.GetItemConfigurations(MilestonePluginDefinition.MilestonePluginPluginId, null, MilestonePluginDefinition.MilestonePluginKind);

            VideoOS.Platform.Item fitem = null;
            if (items.Any())
            {
                foreach (var item in items)
                {
                    if (item.Name == _viewItemManager.SomeName)
                    {
                        fitem = item;
                        break;
                    }
                }
            }

            if (fitem == null)
            {
                _errorTextBlock.Dispatcher.Invoke(delegate ()
                {
                    _errorTextBlock.Text = "ID not found";
                    error = "Could not find conifguration ID";
                });
                return false;
            }

            // TryGetValue leaves the variable null when a key is missing, and that null is passed
            // on to the client as is.
            fitem.Properties.TryGetValue("URL", out String connectionURL);
            fitem.Properties.TryGetValue("User", out String unifyLogin);
            fitem.Properties.TryGetValue("Password", out String unifyPassword);

            // These settings only take effect on the next Login call, which TryLogin makes right
            // after.
            this.unifyClient.SetURL(connectionURL);
            this.unifyClient.SetLogin(unifyLogin, unifyPassword);
            return true;
        }

        /// <summary>
        /// Try to login, draw fancy content or error
        /// </summary>
        private void TryLogin()
        {
            if (debug)
            {
                OutputDebugString("TryLogin");
            }
            // The result arrives in LoginCallback, which runs the license check and starts the
            // data load.
            this.unifyClient.Login(LoginCallback, null, null);
        }

        /// <summary>
        /// Callback if the login finished
        /// </summary>
        /// <param name="success">true if login was successfully</param>
        private void LoginCallback(bool success)
        {
            if (success)
            {
                // Only the license level "SURVEILLANCE" is accepted; any other level sets license
                // to false, which blocks loading and drawing until a later login passes the check.
                license currentLicense = this.unifyClient.getLicense();
                if (!"SURVEILLANCE".Equals(currentLicense.level))
                {
                    _errorTextBlock.Dispatcher.Invoke(delegate ()
                    {
                        _errorTextBlock.Text = "Error";
                        error = "Wrong eyeUNIFY license";
                    });
                    this.license = false;
                    return;
                }
                this.license = true;

                if (debug) {
                    OutputDebugString("License check done");
                }
            // Starts the background load and returns at once, so the header is cleared while data
            // is still being fetched; the load reports its own failures through the same label.
            UpdateUnifyData();
                _errorTextBlock.Dispatcher.Invoke(delegate ()
                {
                   _errorTextBlock.Text = "";
                    error = null;
                });
            }
            else
            {
                // A failed login leaves the previously drawn content in place and only marks the
                // header.
                _errorTextBlock.Dispatcher.Invoke(delegate ()
                {
                    _errorTextBlock.Text = "Error";
                    error = "Connection error. Please check the plugin configuration and reload";
                });
            }
        }

        /// <summary>
        /// Load the eyeUNIFY Informations
        /// </summary>
        private void UpdateUnifyData()
        {
            if(!license)
            {
                return;
            }
            
            if(debug)
                OutputDebugString("UpdateUnifyData");
      
                // The server requests run on a separate thread so the UI thread does not wait on
                // them, and everything visual is handed back through the dispatcher at the end.
                Thread backgroundThread = new Thread(() =>
                {
                    try
                    {
                        walls = this.unifyClient.GetWalls().ToList();
                        // Without walls there is nothing to draw against, so the load stops before
                        // fetching anything else and the previous drawing stays.
                        if (walls.Count == 0)
                        {
                            _errorTextBlock.Dispatcher.Invoke(delegate ()
                            {
                                _errorTextBlock.Text = "Error";
                                error = "No available Wall in eyeUNIFY. Please check eyeUNIFY configuration and user permissions";
                            });
                            return;
                        }
                        // A wall chosen earlier is kept even though it comes from the previous
                        // list; only its id, type and geometry are read later.
                        if (selectedWall == null)
                        {
                            selectedWall = walls[0];
                        }

                        // Layouts, sources and commands are sorted by name with string.CompareTo,
                        // so the buttons and tree entries appear in alphabetical order.
                        layouts = this.unifyClient.GetLayouts().ToList();
                        layouts.Sort((x, y) => x.name.CompareTo(y.name));
                        screens = this.unifyClient.GetScreens().ToList();
                        sources = this.unifyClient.GetExtendedSources().ToList();
                        sources.Sort((x, y) => x.name.CompareTo(y.name));
                        sendCommands = this.unifyClient.GetSendCommands().ToList();
                        sendCommands.Sort((x, y) => x.name.CompareTo(y.name));

                        // Only the selected wall's windows are fetched; another wall's windows are
                        // loaded by ComboBox_SelectionChanged.
                        windows = this.unifyClient.GetExtendedWindows(selectedWall.id).ToList();
                        if (selectedSourceId == "")
                        {
                            selectedSourceId = sources[0].id;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failed request aborts the rest of the load and skips the redraw,
                        // leaving earlier lists that were already replaced in their new state.
                        ShowConnectionError(e);
                        return;
                    }


                    // Drawing touches WPF elements, so it is marshalled to the UI thread; Invoke
                    // blocks this thread until the drawing has run.
                    this.Dispatcher.Invoke(delegate ()
                    {
                        DrawDynamicContent();
                    });
                });

                // The apartment state can only be set before Start.
                backgroundThread.SetApartmentState(ApartmentState.STA);
                backgroundThread.Start();
            
        }

        /// <summary>
        /// Draw the dynmaic content depending on Tab selected
        /// </summary>
        private void DrawDynamicContent()
        {

            if (debug)
            {
                OutputDebugString("DrawDynamicContent");
            }

            if (!license)
            {
                return;
            }

            // Tab index 0 rebuilds the layout buttons, 1 the source tree and 2 the command
            // buttons; any other index, such as -1 when no tab is selected, rebuilds all three.
            switch (this._tabControl.SelectedIndex)
            {
                case 0:
                    CreateLayoutButtonRow();
                break;
                case 1:
                    CreateSourceButtonRow();
                    break;
                case 2:
                    CreateSendCommandButtonRow();
                break;
            default:
                CreateLayoutButtonRow();
                CreateSourceButtonRow();
                CreateSendCommandButtonRow();
                break;
            }
            // Runs whatever tab is shown, so the wall choice is filled after every load.
            FillWallSelectBox();

          
            // Queued at ApplicationIdle so layout work caused by the rebuilt rows is processed
            // before the canvas is measured and drawn.
            this._WindowCanvas.Dispatcher.Invoke(delegate () {
                if (debug)
                {
                    OutputDebugString("CanvasDisp");
                   }
                   DrawWindows();
            }, DispatcherPriority.ApplicationIdle);
            

            
        }

        /// <summary>
        /// Create the Wall Selection Filling
        /// </summary>
        private void FillWallSelectBox()
        {
            if (!license)
            {
                return;
            }
            // The list is rebuilt only when the number of walls differs from the number of
            // entries; clearing it empties the selection.
            if (comboBox.Items.Count == walls.Count)
            {
                return;
            }
            comboBox.Items.Clear();
            foreach (var wall in walls)
            {
                ComboBoxItem wallMenuItem = new ComboBoxItem
                {
                    Content = wall.name,
                    Tag = wall
                };
                comboBox.Items.Add(wallMenuItem);
            }

            // The handler is attached before the index is set, so choosing the first wall here
            // raises ComboBox_SelectionChanged and fetches that wall's windows.
            comboBox.SelectionChanged += ComboBox_SelectionChanged;
            // After a rebuild SelectedIndex is -1, so the first wall is chosen.
            if (comboBox.SelectedIndex < 1)
            {
                comboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Converts std::Drawing Color to Windows.Media Color
        /// </summary>
        /// <param name="inColor"></param>
        /// <returns></returns>
        private static Color GetWindowsMediaColor(System.Drawing.Color inColor)
        {
            // Copies alpha and the three color channels unchanged, so an opaque gray (255, 128,
            // 128, 128) keeps the same four values in WPF.
            return Color.FromArgb(inColor.A, inColor.R, inColor.G, inColor.B);
        }

        /// <summary>
        /// Draw the Windows and the eyeUNIFY Windows grid
        /// </summary>
        /// 
        private void DrawWindows()
        {
            if (!license)
            {
                return;
            }
            // With no screens the method returns before clearing, so the previous drawing stays on
            // the canvas.
            if (screens.Count == 0)
            {
                return;
            }

            // Set the correct css width and height
            this.UpdateLayout();
            // UpdateLayout followed by an explicit measure and arrange makes ActualWidth and
            // ActualHeight reflect the current size before they are read below.
            _WindowCanvas.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            _WindowCanvas.Arrange(new Rect(0, 0, _WindowCanvas.DesiredSize.Width, _WindowCanvas.DesiredSize.Height));

            double width = this._WindowCanvas.ActualWidth;
            double height = this._WindowCanvas.ActualHeight;

            if (debug)
            {
                OutputDebugString("Draw Windows");
            }

            // Remove old elements
            CleanWindows();
            if (debug)
            {
                OutputDebugString("Clean Windows");
            }

            // The old boxes are already removed at this point, so a wall with zero size ends up
            // with an empty canvas.
            Size s = GetSize(screens);
            // A wall without a size has no geometry to scale against.
            if (s.Width == 0 || s.Height == 0)
            {
                return;
            }
            foreach (var window in windows)
            {

                // Draw eyeUNIFY window rectangle
                double rectWidth = window.pos.width / s.Width * width;
                double rectHeight = window.pos.height / s.Height * height;

                // Each window is scaled from wall coordinates to canvas pixels by the ratio of
                // canvas size to wall size. With a wall 3840 wide and a canvas 800 wide, a window
                // at x 960 with width 1920 gets left 200 and width 400; the vertical values follow
                // the same rule.
                double rectX = window.pos.x / s.Width * width;
                double rectY = window.pos.y / s.Height * height;
                CreateWindow(rectX, rectY, rectWidth, rectHeight, window);
            }
        }

        /// <summary>
        /// Creates a eyeUNIFY window element
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="w"></param>
        public void CreateWindow(double x, double y, double width, double height, ExtendedWindow w)
        {
            // The border wraps the window canvas and adds 2 pixels on each side, so the drawn box
            // is 4 pixels larger than the scaled width and height.
            Border outerBorder = new Border
            {
                BorderBrush = ColorPallete.mainColorBrush,
                BorderThickness = new Thickness(2)
            };

            // Tag holds the window itself, which the click handler reads back to know which window
            // was hit.
            Canvas newCanvas = new Canvas
            {
                Background = ColorPallete.mainColorLightBrush,
                Height = height,
                Width = width,
                Tag = w,
                Margin = new Thickness(0)
            };

            TextBlock newName = new TextBlock
            {
                Text = w.name,
                Foreground = ColorPallete.mainColorSuperLightBrush,
                Margin = new Thickness(3)
            };

            outerBorder.Child = newCanvas;

            newCanvas.Children.Add(newName);
            newCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(NewCanvas_MouseLeftButtonDown);

            // Position is set on the border because it is the direct child of _WindowCanvas;
            // Canvas.Left and Canvas.Top take effect only on direct children.
            Canvas.SetTop(outerBorder, y);
            Canvas.SetLeft(outerBorder, x);
            this._WindowCanvas.Children.Add(outerBorder);
        }

        /// <summary>
        /// Finds the size of a wall
        /// </summary>
        /// <param name="screens"></param>
        /// <returns></returns>
        private Size GetSize(List<Screen> screens)
        {
            Size s = new Size();
            s.Width = 0;
            s.Height = 0;
            // For a wall of type "area", the size comes straight from its area width and height,
            // and the screen list is not used.
            if ("area".Equals(this.selectedWall.type))
            {
                s.Width = this.selectedWall.areaWidth;
                s.Height = this.selectedWall.areaHeight;
            }
            else
            {
                // Otherwise the size is the bounding box of all executors: each executor's offset
                // plus its screen's size, keeping the largest right and bottom edges. Two
                // 1920x1080 screens at x 0 and x 1920 give 3840x1080; executors whose screen is
                // not in the list are skipped.
                foreach (Executor e in this.selectedWall.executors)
                {
                    Screen screen = screens.Find(sc => sc.id.Equals(e.screenId));
                    if (screen != null)
                    {
                        int maxx = e.x + screen.width;
                        int maxy = e.y + screen.height;
                        if (s.Width < maxx)
                        {
                            s.Width = maxx;
                        }
                        if (s.Height < maxy)
                        {
                            s.Height = maxy;
                        }


                    }
                }
            }
            
            return s;
        }

        private void CleanWindows()
        {
            _WindowCanvas.Children.Clear();
        }

        /// <summary>
        /// Initalize the Canvas and the controls displayed on it
        /// </summary>
        private void InitializeButtonRows()
        {
            if (debug)
            {
                OutputDebugString("InitialiseButtonRows");
            }
            
            // Builds the command buttons and the source tree without regard to the selected tab.
            this.CreateSendCommandButtonRow();

            CreateSourceButtonRow();
        }



        private void CreateSourceButtonRow()
        {
            
                // The colors are applied even when the list is empty, which returns before the
                // tree is touched and leaves its old nodes.
                this._sourceTree.Background = ColorPallete.mainColorLightBrush;
                this._sourceTree.Foreground = Brushes.Black;
                if (sources.Count == 0)
                {
                    return;
                }

                try
                {
                    // The tree is only rebuilt when the sources differ from those it was built from.
                    // Otherwise the existing nodes keep their expansion and selection.
                    String shownSources = String.Join("\n", sources.Select(s => s.id + "\t" + s.name + "\t" + s.folder));
                    if (!shownSources.Equals(treeSources))
                    {
                        // Built from the root path "", which returns the top folder nodes first
                        // and then the sources whose folder is empty.
                        var panel = recursiveFolderFilling(sources, "");
                        treeSources = shownSources;
                        _sourceTree.Items.Clear();
                        foreach(TreeViewItem p in panel)
                        {
                            p.Foreground = Brushes.Black;
                            _sourceTree.Items.Add(p);
                        }
                       
                    }
                }
                catch (Exception e)
                {
                    // A failure while building the nodes is only traced; since treeSources is
                    // assigned after the build, the next draw tries the rebuild again.
                    OutputDebugString(e.StackTrace);
                }
            
        }

        /// <summary>
        /// Create folder structure
        /// </summary>
        /// <param name="sources">Sources</param>
        /// <param name="path">path</param>
        /// <returns></returns>
        private List<TreeViewItem> recursiveFolderFilling(List<ExtendedSource> sources, String path)
        {
            // Builds one level of the tree for the given path: sources whose folder equals path
            // become leaf nodes, and every other source is grouped by the next folder segment and
            // passed down in a recursive call. Folders use '/' as separator, and a null or empty
            // folder counts as the root "".
            List<TreeViewItem> items = new List<TreeViewItem>();

            List<ExtendedSource> folderSources = new List<ExtendedSource>();
            // SortedDictionary keeps the folder nodes ordered by name; they are added before this
            // level's leaf sources.
            SortedDictionary<String, List<ExtendedSource>> folders = new SortedDictionary<string, List<ExtendedSource>>();

            String folder = "";
            foreach (ExtendedSource source in sources)
            {
                if (source.folder == null || source.folder == "")
                {
                    folder = "";
                }
                else
                {
                    folder = source.folder;
                }

                if (folder == path)
                {
                    folderSources.Add(source);
                }
                else
                {
                    // Example at path "A": folder "A/B/C" loses the prefix to "/B/C", then the
                    // leading slash to "B/C", and is grouped under "B".
                    if (folder.StartsWith(path))
                    {
                        folder = folder.Substring(path.Length);
                    }
                    if (folder.StartsWith("/"))
                    {
                        folder = folder.Substring(1);
                    }
                    folder = folder.Split('/')[0];

                    if (folders.ContainsKey(folder))
                    {
                        folders[folder].Add(source);
                    }
                    else
                    {
                        List<ExtendedSource> newFolder = new List<ExtendedSource>();
                        newFolder.Add(source);
                        folders.Add(folder, newFolder);
                    }
                }
            }

            foreach (KeyValuePair<String, List<ExtendedSource>> fol in folders)
            {
                TreeViewItem newTreeviewItem = new TreeViewItem
                {
                    Header = fol.Key,
                    Foreground = Brushes.Red,
                    Margin = new Thickness(5, 2, 5, 2),
                    Tag = fol.Key
                };

                foreach (ExtendedSource source in fol.Value)
                {
                    // A folder opens when the selected source lies anywhere below it, because
                    // fol.Value holds all sources of that subtree.
                    if (source.id == this.selectedSourceId)
                    {
                        newTreeviewItem.IsExpanded = true;
                    }
                 }

                // A slash joins path and segment except at the root, so path "" gives "B" and path
                // "A" gives "A/B". The change to path persists for later folders of this level,
                // where the check then adds nothing more.
                if (path != "" && !path.EndsWith("/"))
                {
                    path += "/";
                }

                List<TreeViewItem> subItems = recursiveFolderFilling(fol.Value, path + fol.Key);
                foreach (TreeViewItem subitem in subItems)
                {
                    newTreeviewItem.Items.Add(subitem);
                }

                items.Add(newTreeviewItem);
            }


            foreach (ExtendedSource source in folderSources)
            {
                TreeViewItem newTreeviewItem = new TreeViewItem
                {
                    Header = source.name,
                    Foreground = ColorPallete.mainColorLightBrush,
                    Margin = new Thickness(5, 2, 5, 2),
                    Tag = source
                };

                // Only leaf nodes get the handler, so selecting a folder leaves selectedSourceId
                // unchanged.
                newTreeviewItem.Selected += this.TreeViewItem_Selected;
                // Setting IsSelected here raises Selected, which stores the same id again.
                if (this.selectedSourceId != null && this.selectedSourceId != "" && source.id == this.selectedSourceId)
                {
                    newTreeviewItem.IsSelected = true;
                }
                items.Add(newTreeviewItem);
            }
         
            return items;
           
        }
     

        /// <summary>
        /// Initalize the button rows at the top
        /// </summary>
        private void CreateLayoutButtonRow()
        {
            // The buttons are recreated on every draw; clearing first removes the previous set.
            this._LayoutPanel.Children.Clear();
            if (layouts.Count == 0)
            {
                return;
            }
            for (int i = 0; i < layouts.Count; i++)
            {
                // Tag carries the layout, which OnLayoutButtonClick reads back from the clicked
                // button.
                Button btn = new Button
                {
                    Content = layouts[i].name,
                    Tag = layouts[i],
                    Background = ColorPallete.mainColorBrush,
                    Foreground = ColorPallete.backgroundColorBrush,
                    Margin = new Thickness(5, 2, 5, 2)
                };
                btn.Click += (s, e) => { OnLayoutButtonClick(s, e); };
                this._LayoutPanel.Children.Add(btn);
            }
        }

      

        private void CreateSendCommandButtonRow()
        {
            // The panel is cleared first, so an empty command list leaves no stale buttons.
            this._SendCommandPanel.Children.Clear();
            if (sendCommands.Count == 0)
            {
                return;
            }
            for (int i = 0; i < sendCommands.Count; i++)
            {
                // Tag carries the command, which OnSendcommandButtonClick reads back from the
                // clicked button.
                Button btn = new Button
                {
                    Content = sendCommands[i].name,
                    Tag = sendCommands[i],
                    Background = ColorPallete.mainColorBrush,
                    Foreground = ColorPallete.backgroundColorBrush,
                    Margin = new Thickness(5, 2, 5, 2)
                };
                btn.Click += (s, e) => { OnSendcommandButtonClick(s, e); };
                this._SendCommandPanel.Children.Add(btn);
            }
        }

        #region Event Handlers
  

  


        /// <summary>
        /// Event Handler, if the user selects a other tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from selectors inside the tabs, such as the wall
            // combo box; checking the source limits the reload to real tab switches.
            if (e.Source is TabControl)
            {
                Reload();
            }
        }

        /// <summary>
        /// Event Handler, User clicks on a Windows, new source with the content
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void NewCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing is sent until a source has been picked in the tree and a wall is known.
            if (selectedSourceId == "" || selectedSourceId == null || selectedWall == null)
            {
                return;
            }
            ExtendedWindow w = (ExtendedWindow)((sender as Canvas).Tag);

            if(w == null)
            {
                return;
            }

            ExtendedSource rsource = null;
            // If several sources share the id, the last one found is used.
            foreach (ExtendedSource source in sources)
            {
                if (this.selectedSourceId.Equals(source.id))
                {
                    rsource = source;
                }
            }

            if(rsource == null)
            {
                return;
            }

            try
            {
                // The request runs on the UI thread, so the view waits for the server here.
                this.unifyClient.ReplaceWindow(rsource, w, this.selectedWall);
            }
            catch (Exception ex)
            {
                ShowConnectionError(ex);
                return;
            }

            // Reload logs in again, and the redraw showing the changed window follows from the
            // login callback.
            Reload();
        }

        /// <summary>
        /// Event Handler, another wall is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (debug)
            {
                OutputDebugString("ComboBoxSelectionChange started");
            }
            try
            {
                // Clearing the items empties the selection and leaves SelectedItem null; the
                // failed access is caught and the previously selected wall is kept.
                if (((ComboBoxItem)comboBox.SelectedItem).Tag != null)
                {
                    this.selectedWall = (Wall)((ComboBoxItem)comboBox.SelectedItem).Tag;
                }
            }
            catch
            {
                // eat it
            }
            if (debug)
            {
                OutputDebugString("selectedWallChanged");
            }

            // Only the windows are refetched for the new wall, on a background STA thread like the
            // full load.
            Thread backgroundThread = new Thread(() =>
            {
                if (debug)
                {
                    OutputDebugString("ComboBoxSelectionChange Thread started");
                }
                try
                {
                    windows = this.unifyClient.GetExtendedWindows(this.selectedWall.id).ToList();
                }
                catch (Exception ex)
                {
                    ShowConnectionError(ex);
                    return;
                }
                // Loaded priority lets pending layout finish before the canvas is redrawn; the
                // background thread waits in Invoke until it has run.
                this._WindowCanvas.Dispatcher.Invoke(delegate () {
                    if (debug)
                    {
                        OutputDebugString("ComboBoxSelectionChange Dispatcher started");
                    }
                    DrawWindows();
                }, DispatcherPriority.Loaded);  
            });
            backgroundThread.SetApartmentState(ApartmentState.STA);
            backgroundThread.Start();
               
        }

        /// <summary>
        /// Event Handler, to reload the content of the plugin
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ReloadBtn_Click(object sender, RoutedEventArgs e)
        {
            // The reload starts first. The dot animation then takes about 600 ms, waiting without
            // blocking the UI thread.
            this.Reload();
            // The async delegate returns to Invoke at its first await, so the click handler
            // finishes at once. The label reads "Reload.", "Reload.." and "Reload..." before it is
            // reset.
            this._ReloadBtn.Dispatcher.Invoke(async delegate () {
                for (int i = 0; i < 3; i++)
                {
                    _ReloadBtn.Content = _ReloadBtn.Content?.ToString() + ".";
                    await Task.Delay(200);
                }
                _ReloadBtn.Content = "Reload";
            });
        }

        private void _ClearWallBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the selected wall using the current screen list; afterwards Reload
                // refreshes the view.
                unifyClient.clearWall(this.selectedWall, screens);
            }
            catch (Exception ex)
            {
                ShowConnectionError(ex);
                return;
            }
            this.Reload();
        }

        /// <summary>
        /// Event Handler, user selects a source
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TreeViewItem_Selected(object sender, RoutedEventArgs e) 
        {
            if (debug)
            {
                OutputDebugString("TreeViewItem_Selected");
            }
            // The handler is attached only to leaf nodes, whose Tag is the source; the id is just
            // stored, and nothing is sent until a window is clicked.
            var source = (ExtendedSource)((sender as TreeViewItem).Tag);
            this.selectedSourceId = source.id;
        }

        /// <summary>
        /// Event Handler, User clicks on source button
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        private void OnSourceButtonClick(object s, RoutedEventArgs e)
        {
            // Stores the id and marks the clicked button with a red 2-pixel border.
            this.selectedSourceId = ((ExtendedSource)((s as Button).Tag)).id;
            (s as Button).BorderBrush = ColorPallete.redColorBrush;
            (s as Button).BorderThickness = new Thickness(2);
          
        }

     

        /// <summary>
        /// Event Handler, User clicks on layout button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLayoutButtonClick(object sender, EventArgs e)
        {
            Layout l = (Layout)((sender as Button).Tag);
            try
            {
                // Opens the layout on the selected wall with the known screens, then Reload
                // fetches and draws the result.
                this.unifyClient.OpenLayout(l, this.selectedWall, this.screens);
            }
            catch (Exception ex)
            {
                ShowConnectionError(ex);
                return;
            }
            Reload();
        }

        private void OnSendcommandButtonClick(object sender, EventArgs e)
        {
            sendCommand command = (sendCommand)((sender as Button).Tag);
            try
            {
                // No reload follows a command, so the view keeps its current drawing.
                this.unifyClient.SendsendCommand(command);
            }
            catch (Exception ex)
            {
                ShowConnectionError(ex);
            }
        }

     

        #endregion

       
        #region Color Handling

        /// <summary>
        /// Sets the Color of the Header of the plugin
        /// </summary>
        private void SetHeaderColors()
        {
            // Theme colors are System.Drawing colors and are converted for WPF brushes; selected
            // and unselected items use different theme entries.
            if (Selected)
            {
                _headerGrid.Background = new SolidColorBrush(GetWindowsMediaColor(ClientControl.Instance.Theme.ViewItemSelectedHeaderColor));
                _nameTextBlock.Foreground = new SolidColorBrush(GetWindowsMediaColor(ClientControl.Instance.Theme.ViewItemSelectedHeaderTextColor));
                _headerTextBlock.Foreground = new SolidColorBrush(GetWindowsMediaColor(ClientControl.Instance.Theme.ViewItemSelectedHeaderTextColor));
            }
            else
            {
                _headerGrid.Background = new SolidColorBrush(GetWindowsMediaColor(ClientControl.Instance.Theme.ViewItemHeaderColor));
                _nameTextBlock.Foreground = new SolidColorBrush(GetWindowsMediaColor(ClientControl.Instance.Theme.ViewItemHeaderTextColor));
                _headerTextBlock.Foreground = new SolidColorBrush(GetWindowsMediaColor(ClientControl.Instance.Theme.ViewItemHeaderTextColor));
            }

        }

        #endregion

        #region Methods, overriden from VideoOS.Platform.Client.ViewItemContent

        /// <summary>
        /// Inherited from VideoOS.Platform.Client.ViewItemContent: called when plugin is started
        /// </summary>
        public override void Init()
        {
            // Listeners are attached here rather than in the constructor, so the first login and
            // load in the constructor run without them; Close removes the same ones.
            SetUpApplicationEventListeners();
        }

        /// <summary>
        /// Inherited from VideoOS.Platform.Client.ViewItemContent: called when plugin is stopped
        /// </summary>
        public override void Close()
        {
            RemoveApplicationEventListeners();
        }

        /// <summary>
        /// Inherited from VideoOS.Platform.Client.ViewItemContent: called when View Item is printed (if printing is supported)
        /// </summary>
        public override void Print()
        {
            Print("eyeUNIFY Control Plugin for Milestone", "briravia - A Valdetro Company");
        }
        #endregion

        private void ViewItemWpfUserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Left mouse button selects ViewItem unless it is already selected
                FireClickEvent();
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                FireRightClickEvent(e);
            }
        }

        private void ViewItemWpfUserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                FireDoubleClickEvent();
                if (this.unifyClient.IsConnected())
                {
                    this._WindowCanvas.Dispatcher.Invoke(delegate () {
                    }, DispatcherPriority.SystemIdle);
                }
            }
        }

        #region Workaround for catching RightClick

        public event EventHandler RightClickEvent;

        /// <summary>
        /// Derive from this class in your ViewItemUserControl to get more info about events
        /// </summary>
        /// <param name="e"></param>
        protected virtual void FireRightClickEvent(EventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler handler = RightClickEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Message and event Handling
        /// <summary>
        /// Called when a property is changed in the ViewItemManager.
        /// Note that built-in properties (like name) must be handled in MilestonePluginViewItemManager class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewItemManagerPropertyChangedEvent(object sender, EventArgs e)
        {
            // The header follows the new name, and Reload looks up the configuration item under
            // it.
            this._nameTextBlock.Text = _viewItemManager.SomeName;
            this.Reload();
        }

        /// <summary>
        /// Called if the smart client theme changes
        /// Sets the current theme for the smart client
        /// </summary>
        /// <param name="message"></param>
        /// <param name="destination"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        private object ThemeChangedIndicationHandler(Message message, FQID destination, FQID source)
        {
            this.SetHeaderColors();
            return null;
        }
        #endregion

        #region properties
        public override bool Maximizable
        {
            get
            {
                return true;
            }
        }

        public override bool Selectable
        {
            get
            {
                return true;
            }
        }

        public override bool Selected
        {
            get
            {
                return base.Selected;
            }
            set
            {
                // The base value is set first so that SetHeaderColors reads the new state.
                base.Selected = value;

                SetHeaderColors();
            }
        }
        #endregion

        #region Message Setup
        private void SetUpApplicationEventListeners()
        {
            _viewItemManager.PropertyChangedEvent += ViewItemManagerPropertyChangedEvent;
            // Each receiver filters by message id: theme changes recolor the header, and server
            // configuration changes trigger a reload.
            _themeChangedReceiver = EnvironmentManager.Instance.RegisterReceiver(ThemeChangedIndicationHandler, new MessageIdFilter(MessageId.SmartClient.ThemeChangedIndication));
            _configChangedReceiver = EnvironmentManager.Instance.RegisterReceiver(PluginConfigChangeHandler, new MessageIdFilter(MessageId.Server.ConfigurationChangedIndication));
        }

        private void RemoveApplicationEventListeners()
        {
            _viewItemManager.PropertyChangedEvent -= ViewItemManagerPropertyChangedEvent;
            EnvironmentManager.Instance.UnRegisterReceiver(_themeChangedReceiver);
            _themeChangedReceiver = null;
            EnvironmentManager.Instance.UnRegisterReceiver(_configChangedReceiver);
            _configChangedReceiver = null;
        }


        #endregion

        private object PluginConfigChangeHandler(Message message, FQID dest, FQID sender)
        {
            // Reloads on every server configuration change, not only on changes to this plugin's
            // items; returning null gives the messaging system no reply.
            Reload();
            return null;
        }

     
    }
}
