/*
 * Integration tests that drive UnifyClient over HTTP against a Controller bound to a free loopback
 * port and loaded from data.json in the test output folder. xUnit builds a new instance for each
 * test, so each test gets its own controller, which Dispose stops. Connect sets the URL and
 * credentials on the client from UnifyClient.GetInstance. Login turns the client's callback-based
 * login into a blocking call. The assertions on names, ids and positions rely on the entries in
 * data.json.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading.Tasks;
using WallController;
using Xunit;

namespace MilestonePlugin.Tests
{
    /// <summary>
    /// UnifyClient as the view item calls it, against the controller stand-in started on a free port with a fresh state.
    /// </summary>
    public class UnifyClientTests : IDisposable
    {
        private readonly int _port;
        private readonly Controller _controller;
        private readonly UnifyClient _client;

        public UnifyClientTests()
        {
            // Port 0 lets the OS choose a free port. The probe is stopped so the Controller can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _controller = new Controller(_port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
            // These are the credentials the controller accepts. Other tests log in with them
            // through _client.
            _client = Connect("operator", "operator-secret");
        }

        public void Dispose()
        {
            // Stops the controller so the port and its state do not carry over to the next test.
            _controller.Stop();
        }

        private UnifyClient Connect(string user, string password)
        {
            UnifyClient client = UnifyClient.GetInstance();
            // Given as host:port with no scheme. SetURL is expected to add one.
            client.SetURL("localhost:" + _port);
            client.SetLogin(user, password);
            return client;
        }

        private static bool Login(UnifyClient client)
        {
            var result = new TaskCompletionSource<bool>();
            // The callback reports the login result; the other two arguments are passed as null.
            // The 15 second wait fails the test if the callback never comes.
            client.Login(status => result.SetResult(status), null, null);
            Assert.True(result.Task.Wait(15000));
            return result.Task.Result;
        }

        private static string Positions(IEnumerable<ExtendedWindow> windows)
        {
            // Each window becomes "x,y,width,height" and the windows are joined by spaces, for
            // example "480,0,480,270".
            return string.Join(" ", windows.Select(w => w.pos.x + "," + w.pos.y + "," + w.pos.width + "," + w.pos.height));
        }

        [Fact]
        public void LoginSucceedsOnlyWithTheControllersCredentials()
        {
            Assert.True(Login(_client));
            Assert.True(_client.IsConnected());

            UnifyClient wrongPassword = Connect("operator", "wrong");
            // A wrong password must both fail the login and leave IsConnected false.
            Assert.False(Login(wrongPassword));
            Assert.False(wrongPassword.IsConnected());

            Assert.False(Login(Connect(null, null)));

            // A certificate with chain errors must be rejected.
            Assert.False(_client.ValidateServerCertificate(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void SetUrlAddsTheSchemeAndIgnoresAHostThatIsNeitherAnIpAddressNorLocalhost()
        {
            // The host name is neither an IP address nor localhost, yet the login must still reach
            // the local controller.
            _client.SetURL("wall-controller.example:" + _port);
            Assert.True(Login(_client));
        }

        [Fact]
        public void FetchesTheControllersData()
        {
            Assert.True(Login(_client));

            Wall[] walls = _client.GetWalls();
            Assert.Equal(new[] { "Control Room", "Overview" }, walls.Select(w => w.name));
            Assert.Equal("screen-fullhd", walls[0].executors[1].screenId);
            Assert.Equal(1920, walls[1].areaWidth);
            Layout[] layouts = _client.GetLayouts();
            Assert.Equal(new[] { 0, 1, 2 }, layouts.Select(l => l.openMode));
            Assert.Equal("480,0,480,270", Positions(layouts[2].windows.Skip(1)));
            Assert.Equal(1080, Assert.Single(_client.GetScreens()).height);
            ExtendedSource[] sources = _client.GetExtendedSources();
            // Folders may repeat, be empty or be null, and all are returned as stored.
            Assert.Equal(new[] { "Cameras/Outdoor", "Cameras/Outdoor", "Cameras", "", null }, sources.Select(s => s.folder));
            Assert.Equal(new[] { 9002, 9003 }, _client.GetSendCommands()[1].destinations.Select(d => d.port));
            Assert.Equal(new[] { "window-main", "window-top", "window-bottom" }, _client.GetExtendedWindows("wall-grid").Select(w => w.id));
            Assert.Equal("Lobby", _client.GetExtendedWindows("wall-grid")[1].source.name);
            // The area wall has no windows in the data, so an empty array is expected, not an
            // error.
            Assert.Empty(_client.GetExtendedWindows("wall-area"));
            Assert.NotEqual("SURVEILLANCE", _client.getLicense().level);
        }

        [Fact]
        public void OpenLayoutScalesItsWindowsToTheWallAndKeepsReplacesOrRemovesOverlappingWindowsByOpenMode()
        {
            Assert.True(Login(_client));
            Wall wall = _client.GetWalls()[0];
            List<Screen> screens = _client.GetScreens().ToList();

            // 2: only the window under the new ones goes.
            _client.OpenLayout(_client.GetLayouts()[2], wall, screens);
            ExtendedWindow[] windows = _client.GetExtendedWindows(wall.id);
            Assert.Equal("1920,0,1920,540 1920,540,1920,540 0,0,960,540 960,0,960,540", Positions(windows));
            Assert.Equal(new[] { "window-top", "window-bottom" }, windows.Take(2).Select(w => w.id));
            Assert.Equal("layout-corner", windows[3].layoutId);
            Assert.Equal("wall-grid", windows[3].wallId);

            // 0: every window stays.
            _client.OpenLayout(_client.GetLayouts()[0], wall, screens);
            // The two full-screen windows of openMode 0 are appended after the four already there.
            Assert.Equal(Positions(windows) + " 0,0,1920,1080 1920,0,1920,1080", Positions(_client.GetExtendedWindows(wall.id)));

            // 1: the layout replaces them all, the same each time it is opened.
            Layout lobby = _client.GetLayouts()[1];
            _client.OpenLayout(lobby, wall, screens);
            Assert.Equal("0,0,1920,540 1920,540,1920,540", Positions(_client.GetExtendedWindows(wall.id)));
            // Opening the layout a second time must give the same two windows, not four, so
            // openMode 1 also removes windows the layout itself placed.
            _client.OpenLayout(lobby, wall, screens);
            Assert.Equal("0,0,1920,540 1920,540,1920,540", Positions(_client.GetExtendedWindows(wall.id)));
        }

        [Fact]
        public void ReplacesAWindowsSourceClearsTheWallAndSendsACommand()
        {
            Assert.True(Login(_client));
            Wall wall = _client.GetWalls()[0];
            ExtendedSource yard = _client.GetExtendedSources()[1];

            // Window 1 gets the second source. It takes the source's name, Yard, but keeps its id
            // and position.
            _client.ReplaceWindow(yard, _client.GetExtendedWindows(wall.id)[1], wall);
            ExtendedWindow[] windows = _client.GetExtendedWindows(wall.id);
            Assert.Equal(new[] { "source-gate", "source-yard", "source-dashboard" }, windows.Select(w => w.source.id));
            Assert.Equal("Yard", windows[1].name);
            Assert.Equal("1920,0,1920,540", Positions(windows.Skip(1).Take(1)));

            _client.clearWall(wall, _client.GetScreens().ToList());
            Assert.Empty(_client.GetExtendedWindows(wall.id));
            // After clearWall the window no longer exists on the controller, so replacing it
            // raises a WebException.
            Assert.Throws<WebException>(() => _client.ReplaceWindow(yard, windows[1], wall));

            _client.SendsendCommand(_client.GetSendCommands()[1]);
            // The controller records each command it receives, so the test can check that exactly
            // one arrived and that it has the alarm command's id.
            Assert.Equal("command-alarm", (string)Assert.Single(_controller.SentCommands)["id"]);
        }

        [Fact]
        public void WallSizeComesFromItsExecutorsScreensOrFromItsArea()
        {
            var screens = new List<Screen> { new Screen { id = "hd", width = 1920, height = 1080 } };
            var grid = new Wall
            {
                type = "grid",
                executors = new[]
                {
                    new Executor { x = 0, y = 0, screenId = "hd" },
                    new Executor { x = 1920, y = 0, screenId = "hd" },
                    new Executor { x = 3840, y = 1080, screenId = "unknown" }
                }
            };
            // A grid wall's size is the furthest right and bottom edge of its executors' screens:
            // 1920 + 1920 = 3840 by 0 + 1080 = 1080. The executor whose screen id is not in the
            // list does not count, even at 3840,1080.
            size gridSize = grid.getSize(screens);
            Assert.Equal(new[] { 3840, 1080 }, new[] { gridSize.width, gridSize.height });

            var area = new Wall { type = "area", areaWidth = 1920, areaHeight = 540, executors = grid.executors };
            // An area wall takes areaWidth and areaHeight and ignores its executors.
            size areaSize = area.getSize(screens);
            Assert.Equal(new[] { 1920, 540 }, new[] { areaSize.width, areaSize.height });
        }
    }
}
