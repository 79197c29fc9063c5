/*
 * Plain data classes that Newtonsoft.Json fills from the server's JSON in UnifyClient and writes
 * back in its requests. Classes with a private [JsonExtensionData] dictionary collect any JSON
 * properties that have no matching field, and Newtonsoft writes those properties out again on
 * serialization. As a result, objects that are read, changed and sent back keep server fields this
 * code does not model, such as the window in ReplaceWindow or the copies in OpenLayout.
 * Wall.getSize combines a wall's own fields, or its executors and the Screen list, into the pixel
 * size that OpenLayout scales layouts to.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;


namespace MilestonePlugin
{
    public class Entity
    {
        public string id;
        public int lastUpdate;               // timestamp last update unix
    }

    /// <summary>
    /// Body of the login POST; LoginWorker always sends keep as false.
    /// </summary>
    public class Login
    {
        public string user { get; set; }
        public string password { get; set; }
        public bool keep { get; set; }
    }

    /// <summary>
    /// The shown code reads only token; LoginWorker stores it, and Request sends it in the
    /// Authorization header.
    /// </summary>
    public class LoginResponse
    {
        public class CustomAccessRights
        {
            public string url;
            public bool includeSub;
            public string method;
        }
        public string id;
        public string token;
        public string username;
        public int expireTime;
        public string[] roles;
        public string type;
        public CustomAccessRights[] customAccessRights;
        public string anonymousLogin;
    }

    public class Wall : Entity
    {
        public string name;
        public string type;                       // grid || area
        public string parentWall;                 // is either null or refers an area or grid Wall with ID
        public int areaX;
        public int areaY;
        public int areaWidth;
        public int areaHeight;
        public int gridWidth;
        public int gridHeight;
        public Executor[] executors;
        /// <summary>
        /// Starts empty and is private, so only Newtonsoft fills and reads it.
        /// </summary>
        [JsonExtensionData]
        private IDictionary<string, JToken> _additionalData = new Dictionary<string, JToken>();

        /// <summary>
        /// Returns the wall's extent in pixels; for example, two executors at (0,0) and (1920,0),
        /// each on a 1920x1080 screen, give 3840x1080.
        /// </summary>
        public size getSize(List<Screen> screens)
        {
            
            size s = new size();
            s.height = 0;
            s.width = 0;
            // Only the exact string "area" uses the stored size; any other type, including null,
            // is measured from its executors.
            if (this.type == "area")
            {
                s.width = this.areaWidth;
                s.height = this.areaHeight;
            }
            else
            {

                // The extent is the largest x+width and largest y+height over the executors,
                // measured from 0. executors must be non-null here, or the loop throws.
                foreach (Executor e in this.executors)
                {
                    // Screens are matched by id. An executor whose screen is not in the list adds
                    // nothing, so an empty list gives 0x0.
                    Screen screen = screens.Find((sc) => { return sc.id == e.screenId; });
                    
                    if(screen != null)
                    {
                        int endx = e.x + screen.width;
                        int endy = e.y + screen.height;
                        if (s.width < endx)
                        {
                            s.width = endx;
                        }

                        if (s.height < endy)
                        {
                            s.height = endy;
                        }
                    }

                }
            }

            return s;
        }
    }

    public class size
    {
        public int width;
        public int height;
    }

    public class Executor                         // part of client wall entity
    {
        public string id;
        public int x;
        public int y;
        public string screenId;
        [JsonExtensionData]
        private IDictionary<string, JToken> _additionalData = new Dictionary<string, JToken>();
    }

    public class ExtendedWindow               // windows from layout
    {
        public string id;
        public string name;
        public string wallId;
        public ExtendedSource source;
        /// <summary>
        /// OpenLayout scales this rectangle and WindowOverlap compares it, so it must be non-null
        /// for windows used there.
        /// </summary>
        public PositionRectangle pos;
        public EdgeRectangle viewport;
        /// <summary>
        /// OpenLayout sets this to the id of the layout the window was opened from.
        /// </summary>
        public string layoutId;

        [JsonExtensionData]
        private IDictionary<string, JToken> _additionalData = new Dictionary<string, JToken>();
    }

    public class ExtendedSource               // part of extended window
    {
        public string id {get; set; }
        public string name { get; set; }
        public string folder { get; set; }
        [JsonExtensionData]
        private IDictionary<string, JToken> _additionalData = new Dictionary<string, JToken>();
    }

    public class Layout                       // former client wall entity
    {
        public string id;
        public string name;
        /// <summary>
        /// Window positions are given in these units. OpenLayout divides the wall size by them, so
        /// a 0 makes the scale infinite or NaN, and Convert.ToInt32 then throws.
        /// </summary>
        public int width;
        public int height;
        public ExtendedWindow[] windows;
        public string folder;
        /// <summary>
        /// Only 1 and 2 change anything in OpenLayout; 0 and any other value add windows without
        /// deleting any.
        /// </summary>
        public int openMode;               // 0 keep other windows; 1 clear all; 2 remove windows on the same position

        [JsonExtensionData]
        private IDictionary<string, JToken> _additionalData = new Dictionary<string, JToken>();
    }

    public class PositionRectangle                // old position representation
    {
        public int x;
        public int y;
        public int width;
        public int height;
    }

    public class EdgeRectangle                    // new viewport representation
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    public class Osd
    {
        public string text;
        /// <summary>
        /// These initial values remain when the incoming JSON lacks the property, because
        /// Newtonsoft assigns only the properties it finds.
        /// </summary>
        public int fontSize = 30;
        public string fontColor = "#ffffff";
        public string bgColor = "#000000";
        public int position;       // 0 top - left; 1: top - middle; 2: bottom - left; 4: bottom - middle; 5: bottom - right;
        [JsonExtensionData]
        private IDictionary<string, JToken> _additionalData = new Dictionary<string, JToken>();
    }

    public class Screen : Entity                       // part of wall screens
    {
        public string name;
        public int width;
        public int height;
        public int x;
        public int y;
        public string executor;
        public int gridWidth;
        public int gridHeight;
        public bool custom;
        [JsonExtensionData]
        private IDictionary<string, JToken> _additionalData = new Dictionary<string, JToken>();
    }

    public class sendCommand
    {
        public class destination
        {
            public string address;
            public int port;
            [JsonExtensionData]
            private IDictionary<string, JToken> _additionalData = new Dictionary<string, JToken>();
        }

        public string id;
        public string name;
        public string udp;
        public destination[] destinations;
        [JsonExtensionData]
        private IDictionary<string, JToken> _additionalData = new Dictionary<string, JToken>();
    }

    public class license
    {
        public string version;
        public int order;
        public string level;
        public string expireDate;
    }

}
