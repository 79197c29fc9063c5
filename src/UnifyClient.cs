/*
 * Talks to the server's REST API with JSON bodies. SetURL normalizes the base address, and
 * SetLogin or Login supply credentials. Login runs LoginWorker on a new thread, which stores the
 * returned token and sets the connected flag; once that flag is set, Request adds an Authorization
 * header to every later call. The other public methods build URLs on the base address and go
 * through Request, which blocks the calling thread and lets network and HTTP errors reach the
 * caller. OpenLayout scales a layout's windows to a wall and sends the additions and deletions
 * together in one PATCH.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using VideoOS.Platform;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace MilestonePlugin
{
    class UnifyClient
    {

        public delegate void LoginCallback(bool status);
        /// <summary>
        /// Each call creates a separate client with its own address, credentials and token.
        /// </summary>
        public static UnifyClient GetInstance()
        {
            return new UnifyClient();
        }
        /// <summary>
        /// Requests use this value as-is until SetURL accepts an address.
        /// </summary>
        string url_base = "localhost";
        private string token;
        private string password;
        private string username;
        private bool connected;
        private LoginCallback cb;

        public license getLicense()
        {

            string url = url_base + "/api/license";
            return JsonConvert.DeserializeObject<license>(Get(url));
        }


        public void SetURL(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return;
            }
            url = url.Trim();
            System.Text.RegularExpressions.Regex protocol = new System.Text.RegularExpressions.Regex("^https?:\\/\\/.*");
            if (!protocol.IsMatch(url))
            {

                url = "http://" + url;
            }

            // The pattern is not anchored, so the URL passes when a dotted IPv4 address or
            // "localhost" appears anywhere in it; otherwise url_base stays unchanged.
            System.Text.RegularExpressions.Regex host = new System.Text.RegularExpressions.Regex(@"(([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}|localhost)");
            if (!host.IsMatch(url))
            {
                return;
            }


            // A port counts only at the very end, optionally followed by one slash; otherwise the
            // scheme's default port is appended.
            System.Text.RegularExpressions.Regex port = new System.Text.RegularExpressions.Regex(":\\d+\\/?$");
            if (!port.IsMatch(url))
            {
                System.Text.RegularExpressions.Regex https = new System.Text.RegularExpressions.Regex("^https");
                if (https.IsMatch(url))
                {
                    url += ":443";
                }
                else
                {
                    url += ":80";
                }

            }

            url_base = url;
        }

        /// <summary>
        /// Only stores the credentials; nothing is sent until Login runs.
        /// </summary>
        public void SetLogin(string username, string password)
        {
            this.username = username;  
            this.password = password;
        }

        public bool IsConnected()
        {
            return connected;
        }

         /// <summary>
         /// Null arguments keep the credentials stored earlier. The method returns at once, and the
         /// callback runs later on the worker thread, not on the caller's thread.
         /// </summary>
         public void Login(LoginCallback cb, string username = null, string password = null)
        {
            if(username != null)
            {
                this.username = username;

            }
            if (password != null)
            {
                this.password = password;
            }


            this.cb = cb;
            Thread t = new Thread(this.LoginWorker);
            t.Start();
        }


        /// <summary>
        /// Clears any old token first. Missing credentials report false without touching connected.
        /// Any failure, whether a network error, an HTTP error or a body that does not deserialize,
        /// sets connected to false and reports false.
        /// </summary>
        public void LoginWorker()
        {
            

            if (token != null)
            {
                token = "";
            }
            if (username == null || password == null)
            {
                cb(false);
                return;
            }


            string url = url_base + "/api/authn/login";

            string payload = JsonConvert.SerializeObject(new Login
            {
                user = username,
                password = password,
                keep = false
            });
          
            LoginResponse loginResponse;
            try
            {
                loginResponse = JsonConvert.DeserializeObject<LoginResponse>(Post(url, payload));
                // A body of JSON null makes loginResponse null, so this access throws, and the
                // catch treats it as a failed login.
                token = loginResponse.token;
            }
            catch (Exception)

            {
                connected = false;
                cb(false);
                return;
            }

            // Set only after the token is stored, so Request sends the header from the next call
            // on.
            connected = true;
            cb(true);
            return;
            
        }

        

        /// <summary>
        /// Exceptions from Request or from deserialization reach the caller unchanged.
        /// </summary>
        public Wall[] GetWalls()
        {

            string url = url_base + "/api/walls";
            return JsonConvert.DeserializeObject<Wall[]>(Get(url));

        }
        
        public Layout[] GetLayouts()
        {
            string url = url_base + "/api/layouts";
           

            return JsonConvert.DeserializeObject<Layout[]>(Get(url));

        }

        public ExtendedWindow[] GetWindows(string wallId)
        {
            string url = url_base + "/api/walls/"+ wallId + "/windows";
           

            return JsonConvert.DeserializeObject<ExtendedWindow[]>(Get(url));

        }
        /// <summary>
        /// Sends the same request as GetWindows; clearWall and OpenLayout use this one.
        /// </summary>
        public ExtendedWindow[] GetExtendedWindows(string wallId)
        {
            string url = url_base + "/api/walls/" + wallId + "/windows";


            return JsonConvert.DeserializeObject<ExtendedWindow[]>(Get(url));

        }
        public Screen[] GetScreens()
        {
            string url = url_base + "/api/screens/";
            return JsonConvert.DeserializeObject<Screen[]>(Get(url));

        }

        public sendCommand[] GetSendCommands()
        {
            string url = url_base + "/api/sendcommands/";

          
            return JsonConvert.DeserializeObject<sendCommand[]>(Get(url));

        }
        public ExtendedSource[] GetSources()
        {
            string url = url_base + "/api/sources/";

            return JsonConvert.DeserializeObject<ExtendedSource[]>(Get(url));

        }

        public ExtendedSource[] GetExtendedSources()
        {
            string url = url_base + "/api/sources/";

            return JsonConvert.DeserializeObject<ExtendedSource[]>(Get(url));

        }

        /// <summary>
        /// POSTs the whole command, including its extension data, and ignores the response body.
        /// </summary>
        public void SendsendCommand(sendCommand sendCommand)
        {
            
            string url = url_base + "/api/sendcommands/send";
           

            Post(url, JsonConvert.SerializeObject(sendCommand));
        }

        private string getSource(string sourceId)
        {
            string url = url_base + "/api/sources/"+sourceId;

            return Get(url);
        }

        /// <summary>
        /// Modifies the caller's window before sending, so it keeps the new source and name even if
        /// the PUT throws.
        /// </summary>
        public void ReplaceWindow(ExtendedSource source, ExtendedWindow replaceWindow, Wall wall)
        {

            replaceWindow.source = source;
            replaceWindow.name = source.name;

            string url = url_base + "/api/walls/" + wall.id + "/windows/" + replaceWindow.id;
            string payload = JsonConvert.SerializeObject(replaceWindow);
            Put(url, payload);
        }


        /// <summary>
        /// Fetches the wall's windows, then deletes them all in one PATCH whose delete list holds
        /// their ids and whose other lists are empty.
        /// </summary>
        public void clearWall(Wall wall, List<Screen> screens)
        {

            List<string> toDelete = new List<string>();

            foreach (ExtendedWindow w in GetExtendedWindows(wall.id))
            {
                toDelete.Add(w.id);
            }



            string deleteUrl = url_base + "/api/walls/" + wall.id + "/windows";
            string deletePayload = JsonConvert.SerializeObject(toDelete);
            
            string deletePatch = "{ \"delete\":"+deletePayload+",\"put\":[],\"post\":[],\"get\":[]}";

            Patch(deleteUrl, deletePatch);
        }

        /// <summary>
        /// Copies each layout window, scales it from layout units to wall pixels, and PATCHes the
        /// copies together with the deletions that openMode chooses. For example, a 1920x1080
        /// layout on a 3840x2160 wall gives a scale of 2, so a window at (100,50) sized 960x540 is
        /// posted at (200,100) sized 1920x1080.
        /// </summary>
        public void OpenLayout(Layout layout, Wall wall, List<Screen> screens)
        {
            
            List<ExtendedWindow> addWindows = new List<ExtendedWindow>();
            List<string> toDelete = new List<string>();
            float x_size = (float)wall.getSize(screens).width / layout.width;
            float y_size = (float)wall.getSize(screens).height / layout.height;

          
            foreach (ExtendedWindow w in layout.windows)
            {
                // The JSON round-trip makes an independent copy, so the layout's own windows keep
                // their positions and the layout can be opened again.
                ExtendedWindow newWindow = JsonConvert.DeserializeObject<ExtendedWindow>(JsonConvert.SerializeObject(w));
                // Convert.ToInt32 rounds to the nearest integer, sending halves to the even
                // neighbour, rather than truncating.
                newWindow.pos.x = Convert.ToInt32(w.pos.x * x_size);
                newWindow.pos.y = Convert.ToInt32(w.pos.y * y_size);
                newWindow.pos.width = Convert.ToInt32(w.pos.width * x_size);
                newWindow.pos.height = Convert.ToInt32(w.pos.height * y_size);
                newWindow.layoutId = layout.id;


                addWindows.Add(newWindow);
            }
            switch(layout.openMode)
            {
                case 0:

                    break;
                case 1:
                    foreach (ExtendedWindow w in GetExtendedWindows(wall.id))
                    {
                        toDelete.Add(w.id);
                    }
                    break;
                // Existing windows are compared with the already scaled new windows, so overlap is
                // judged in wall pixels.
                case 2:

                    foreach (ExtendedWindow w in GetExtendedWindows(wall.id))
                    {
                        foreach(ExtendedWindow w2 in addWindows)
                        {
                            if(WindowOverlap(w, w2))
                            {
                                toDelete.Add(w.id);
                                // Adds each existing window at most once, however many new windows
                                // it overlaps.
                                break;
                            }
                        }
                    }
                    break;


            }

            string url = url_base + "/api/walls/" + wall.id + "/windows";
            string postPayload = JsonConvert.SerializeObject(addWindows);
            string deletePayload = JsonConvert.SerializeObject(toDelete);

            // With openMode 0 the delete list is an empty JSON array.
            string patch = "{ \"delete\":" + deletePayload + ",\"put\":[],\"post\":" + postPayload + ",\"get\":[]}";

            Patch(url, patch);
        }

        /// <summary>
        /// Shrinks both rectangles by 10 pixels on every side, then tests whether they intersect.
        /// For example, x ranges 0–100 and 90–190 become 10–90 and 100–180, which do not meet. With
        /// 80–180, both inner edges land at 90, and because the comparisons are strict this counts
        /// as overlap if the y ranges also meet.
        /// </summary>
        private bool WindowOverlap(ExtendedWindow w1, ExtendedWindow w2)
        {
            int buffer = 10;
            EdgeRectangle pos1 = new EdgeRectangle()
            {
                left = w1.pos.x + buffer,
                top = w1.pos.y + buffer,
                right = w1.pos.x + w1.pos.width - buffer,
                bottom = w1.pos.y + w1.pos.height - buffer

            };

            EdgeRectangle pos2 = new EdgeRectangle()
            {
                left = w2.pos.x + buffer,
                top = w2.pos.y + buffer,
                right = w2.pos.x + w2.pos.width - buffer,
                bottom = w2.pos.y + w2.pos.height - buffer

            };


            if (pos2.bottom < pos1.top) return false;
            if (pos2.right < pos1.left) return false;
            if (pos2.top > pos1.bottom) return false;
            if (pos2.left > pos1.right) return false;

            return true;
        }


        public bool ValidateServerCertificate(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Only a certificate that passes the usual chain and name checks is accepted.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Builds one synchronous request with a JSON content type and a 10-second timeout.
        /// </summary>
        private string Request(string url, string payload, string method)
        {
            
            var webRequest = (HttpWebRequest)System.Net.WebRequest.Create(url);
            
            webRequest.ContentType = "application/json";
            webRequest.Method = method;
            webRequest.Timeout = 10000;

            if (connected)
            {
                webRequest.Headers.Add("Authorization", "UnifyAuth " + token);
            }

            webRequest.ServerCertificateValidationCallback =
            new RemoteCertificateValidationCallback(ValidateServerCertificate);

            // This is a process-wide ServicePointManager setting, so it also applies to other
            // connections the process opens.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            


            
            // GET passes null and sends no body; the writer is disposed before GetResponse, so the
            // body is complete when the request goes out.
            if (payload != null)
            {
                using (var requestWriter = new StreamWriter(webRequest.GetRequestStream()))
                {
                    requestWriter.Write(payload);
                }
            }

            
            // An error response throws a WebException, which goes on to the caller. The login stays
            // valid for later requests.
            string responseString = null;
            var webResponse = webRequest.GetResponse();
            using (var reader = new StreamReader(webResponse.GetResponseStream()))
            {
                responseString = reader.ReadToEnd();
            }

            return responseString;
        }



        private string Patch(string url, string payload)
        {  
            return Request(url, payload,"PATCH"); 
        }

        private string Post(string url, string payload)
        {
            return Request(url, payload,"POST");
        }

        public string Get(string url)
        {
            return Request(url, null,"GET");
        }

        public string Put(string url, string payload)
        {
            return Request(url, payload,"PUT");
        }
    }
}
