/*
 * Runs BaseConnector through a small subclass against sample data and prints each result. The
 * steps cover: reading and writing the saved XML; turning a lists response into ordered Items;
 * storing credentials; setting up SOAP clients for Windows and forms login; building a proxy with
 * a scripted login prompt; and resetting state when the Uri changes. ListConnector only exposes
 * protected base members. All steps share one ActivityReporter and the site and list connectors,
 * so later steps see state that earlier ones set. The log configuration file is named before any
 * connector call, and the log file is printed at the end.
 */
namespace DraraVan.Connectors.Example
{
    using System;
    using System.IO;
    using System.Net;
    using System.Web.Services.Protocols;
    using System.Windows.Forms;
    using System.Xml;
    using DraraVan.Connectors;
    using DraraVan.Utilities;
    using MindManagerViewer.Log;

    /// <summary>
    /// A caller's own SOAP client for the lists web service.
    /// </summary>
    [System.Web.Services.WebServiceBinding(Name = "ListsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class ListsService : SoapHttpClientProtocol
    {
    }

    /// <summary>
    /// A caller's own small connector, built on BaseConnector as the site and list connectors are.
    /// </summary>
    public class ListConnector : BaseConnector
    {
        /// <summary>
        /// Top-level form: the base gets the address directly, and the ID and display name are
        /// written into the protected fields that the base constructor does not take.
        /// </summary>
        public ListConnector(IActivityReporter reporter, Uri uri, string id, string displayName)
            : base(reporter, uri)
        {
            mID = id;
            mDisplayName = displayName;
        }

        /// <summary>
        /// Contained form: the tests show such a connector taking its Uri from the container and
        /// reporting the container's ID and display name.
        /// </summary>
        public ListConnector(IActivityReporter reporter, BaseConnector container, string id)
            : base(reporter, container, id)
        {
        }

        public void Load(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            build(document.DocumentElement);
        }

        public System.Collections.Generic.IList<Item> ReadItems(string response)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(response);
            // getRows collects the z:row elements and sortRows orders them; the tests expect them
            // ordered by file reference.
            return sortRows(getRows(document.DocumentElement));
        }

        public void LogIn(string name, string password, string domain)
        {
            // Credentials are stored for the connector's own Uri. The tests show them shared by
            // every connector on the same host.
            createTemporaryCredentials(mUri, name, password, domain);
        }

        public void UseCookies(CookieContainer cookies)
        {
            AddCookieContainer(mUri, cookies);
        }

        public void Prepare(SoapHttpClientProtocol service)
        {
            setAuthentication(service);
        }

        public IWebProxy Proxy()
        {
            return generateProxy();
        }
    }

    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Log4netLogger.configurationFileInfo = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config"));
            ActivityReporter reporter = new ActivityReporter();
            Uri siteUri = new Uri("http://portal.example/sites/team/");

            Console.WriteLine("1. XML");
            ListConnector site = new ListConnector(reporter, siteUri, "site-1", "Team site");
            ListConnector list = new ListConnector(reporter, site, "list-7");
            // ID and name start empty; Load fills them from the XML, together with the container
            // ID and name that it keeps as persistent values.
            ListConnector saved = new ListConnector(reporter, siteUri, "", "");
            saved.Load("<BaseConnector Url='http://portal.example/sites/team/Lists/Maps/' ID='list-3' Created='2024-01-31 10:00:00Z' " +
                "Author='alice' Modified='2024-02-01 12:30:00Z' Editor='bob' ContainerID='site-1' ContainerDisplayName='Team site' />");
            // CreatedOn is converted to UTC before printing, as the tests compare it, so 10:00Z
            // reads 10:00 in any time zone.
            Console.WriteLine("   read: Url={0} ID={1} Created={2:u} Author={3} ContainerID={4} ContainerDisplayName={5}",
                saved.Uri, saved.ID, saved.CreatedOn.ToUniversalTime(), saved.CreatedBy, saved.PersistentContainerID, saved.PersistentContainerDisplayName);
            Console.WriteLine("   written: {0}", saved.ToXml());

            Console.WriteLine("2. Rows");
            // Each ows_FileRef starts with a lookup ID and ;#, which Item removes. For example,
            // 3;#sites/team/Shared Documents/c.mmap becomes sites/team/Shared Documents/c.mmap,
            // and the c, a, b input order is printed in sorted order.
            string response =
                "<listitems xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'><rs:data ItemCount='3'>" +
                "<z:row ows_FileRef='3;#sites/team/Shared Documents/c.mmap' />" +
                "<z:row ows_FileRef='1;#sites/team/Shared Documents/a.mmap' />" +
                "<z:row ows_FileRef='2;#sites/team/Shared Documents/b.mmap' />" +
                "</rs:data></listitems>";
            foreach (Item item in list.ReadItems(response))
            {
                Console.WriteLine("   {0}", item.ParentFileReference);
            }

            Console.WriteLine("3. Credentials");
            // The tests expect an empty user name to leave Credentials as
            // CredentialCache.DefaultCredentials, so this line prints True.
            list.LogIn("", "secret", "");
            Console.WriteLine("   empty name: default credentials = {0}", list.Credentials == CredentialCache.DefaultCredentials);
            // The domain typed here equals the site's host. The tests read back an empty Domain in
            // that case, so the printed domain is ''.
            list.LogIn("alice", "secret", "portal.example");
            NetworkCredential credential = list.Credentials.GetCredential(siteUri, "NTLM");
            Console.WriteLine("   stored: {0}, domain '{1}'", credential.UserName, credential.Domain);

            Console.WriteLine("4. SOAP authentication");
            ListsService service = new ListsService();
            // With the default Windows login type, the client gets the connector's user agent,
            // PreAuthenticate and the stored credentials.
            list.Prepare(service);
            Console.WriteLine("   Windows: UserAgent={0} PreAuthenticate={1} user={2}", service.UserAgent, service.PreAuthenticate,
                service.Credentials.GetCredential(siteUri, "NTLM").UserName);
            // Forms login needs a cookie container registered for the Uri. With none registered,
            // the tests expect the reporter to get a message naming the url and the client's
            // CookieContainer to stay null.
            list.LoginType = BaseConnector.LoginTypes.SharePointForms;
            list.Prepare(new ListsService());
            Console.WriteLine("   Forms without cookies: reporter says \"{0}\"", reporter.Message);
            CookieContainer cookies = new CookieContainer();
            // The container is registered for the list's Uri in a registry shared by all
            // connectors, and the next Prepare hands this same container to the client.
            list.UseCookies(cookies);
            ListsService formsService = new ListsService();
            list.Prepare(formsService);
            Console.WriteLine("   Forms with cookies: container used = {0}", formsService.CookieContainer == cookies);

            Console.WriteLine("5. Proxy (http_proxy={0})", Environment.GetEnvironmentVariable("http_proxy"));
            // The tests expect no proxy for a local address when the default proxy bypasses local
            // addresses.
            ListConnector local = new ListConnector(reporter, new Uri("http://localhost/sites/team/"), "", "");
            Console.WriteLine("   localhost, not proxied: {0}", local.Proxy() == null ? "null" : "a proxy");
            // Start the timer before calling Proxy: the login prompt blocks this thread, and the
            // timer can only tick inside the prompt's message loop.
            TypeIntoLogin("proxyuser", "proxypass", "");
            IWebProxy proxy = list.Proxy();
            Console.WriteLine("   proxied: credentials {0}", proxy.Credentials.GetCredential(siteUri, "Basic").UserName);
            // No prompt is expected on this second call, because the tests count one prompt for
            // two Proxy calls on one connector.
            Console.WriteLine("   asked again without a prompt: credentials {0}", list.Proxy().Credentials.GetCredential(siteUri, "Basic").UserName);

            Console.WriteLine("6. Uri reset and container");
            Console.WriteLine("   list's container: ID={0} DisplayName='{1}'", list.DynamicContainerID, list.DynamicContainerDisplayName);
            // The tests expect a new Uri to clear the display name and login state. The list reads
            // its container live, so it then reports an empty container name.
            site.Uri = new Uri("http://portal.example/sites/other/");
            Console.WriteLine("   site after a new Uri: DisplayName='{0}' IsLoggedIn={1}", site.DisplayName, site.IsLoggedIn);
            Console.WriteLine("   list's container now: ID={0} DisplayName='{1}'", list.DynamicContainerID, list.DynamicContainerDisplayName);

            string logFile = Path.Combine(Application.LocalUserAppDataPath, "log.txt");
            Console.WriteLine("Log file: {0}", logFile);
            Console.Write(File.ReadAllText(logFile));
        }

        /// <summary>
        /// Nobody types under Xvfb: a timer stands in for the user at the login prompt.
        /// </summary>
        private static void TypeIntoLogin(string name, string password, string domain)
        {
            // A Windows Forms timer ticks on this thread, so it can only fire while the modal
            // prompt pumps messages. The 500 ms delay gives the dialog time to open.
            Timer typing = new Timer { Interval = 500 };
            typing.Tick += (sender, e) =>
            {
                // The timer stops at its first tick, so only one prompt is ever answered. A second
                // prompt at the later Proxy call would wait for input that never comes.
                typing.Stop();
                // The most recently opened form is taken to be the prompt, and its controls are
                // found by the names WindowsLogin gives them.
                Form prompt = Application.OpenForms[Application.OpenForms.Count - 1];
                Console.WriteLine("   prompt: \"{0}\"", prompt.Text);
                prompt.Controls["userName"].Text = name;
                prompt.Controls["password"].Text = password;
                prompt.Controls["domain"].Text = domain;
                ((Button)prompt.Controls["ok"]).PerformClick();
            };
            typing.Start();
        }
    }
}
