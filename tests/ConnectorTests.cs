/*
 * Checks BaseConnector's behaviour through TestConnector, a subclass whose one-line members call
 * protected and static base members. Credentials, cookie containers, active tests and async
 * operations live in registries shared by all connectors. To keep them apart, each test instance
 * uses a host name made unique by a Guid. Tests that change process-wide state, such as TZ or the
 * default proxy, restore it in finally. The tests cover the XML round trip, list rows, per-host
 * credentials, SOAP client setup, the proxy prompt, Uri reset, the registries and the sorting of
 * WebExceptions by HTTP status.
 */
namespace BackEnd.Tests
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Web.Services.Protocols;
    using System.Windows.Forms;
    using System.Xml;
    using DraraVan.Connectors;
    using DraraVan.Utilities;
    using Xunit;
    using Authorization = DraraVan.Connectors.UserStates.Authorization;

    /// <summary>
    /// A connector as a caller derives one, opening BaseConnector's protected members to the tests.
    /// </summary>
    public class TestConnector : BaseConnector
    {
        /// <summary>
        /// Top-level form, as in the example: the ID and display name go straight into the
        /// protected fields.
        /// </summary>
        public TestConnector(IActivityReporter reporter, Uri uri, string id, string displayName)
            : base(reporter, uri)
        {
            mID = id;
            mDisplayName = displayName;
        }

        public TestConnector(IActivityReporter reporter, BaseConnector container, string id)
            : base(reporter, container, id)
        {
        }

        /// <summary>
        /// Each member only calls the base member, so a test failure points at BaseConnector
        /// itself.
        /// </summary>
        public void Build(XmlNode node) { build(node); }
        public IList<Item> Rows(XmlNode node) { return sortRows(getRows(node)); }
        public void LogIn(string name, string password, string domain) { createTemporaryCredentials(mUri, name, password, domain); }
        public void Authenticate(SoapHttpClientProtocol service) { setAuthentication(service); }
        public IWebProxy Proxy() { return generateProxy(); }
        public bool NotAuthorized(WebException error) { return IsNotAuthorizedException(error); }

        public static bool AddOperation(AsyncOperation op) { return AddAsyncOperation(op); }
        public static void RemoveOperation(AsyncOperation op) { RemoveAsyncOperation(op); }
        public static AsyncOperation Resolve(object state) { return ResolveUserState(state); }
        public static Authorization AuthorizationOf(AsyncOperation op) { return getAuthorization(op); }
        public static bool AddTest(Uri uri) { return AddActiveTest(uri); }
        public static void RemoveTest(Uri uri) { RemoveActiveTest(uri); }
        public static bool AddCookies(Uri uri, CookieContainer cookies) { return AddCookieContainer(uri, cookies); }
        public static void RemoveCookies(Uri uri) { RemoveCookieContainer(uri); }
        public static bool ProxyNotAuthorized(WebException error) { return IsProxyNotAuthorizedException(error); }
        public static bool NotFound(WebException error) { return IsNotFoundException(error); }
        public static HttpStatusCode StatusOf(WebException error) { return GetHttpStatusCode(error); }
    }

    /// <summary>
    /// An empty SOAP client is enough, because the tests read only members inherited from
    /// SoapHttpClientProtocol.
    /// </summary>
    [System.Web.Services.WebServiceBinding(Name = "ListsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class ListsService : SoapHttpClientProtocol
    {
    }

    public class ConnectorTests
    {
        private readonly ActivityReporter reporter = new ActivityReporter();
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own host name.
        /// Entries a test leaves in the static registries cannot match another test's Uri.
        /// </summary>
        private readonly Uri site = new Uri("http://portal" + Guid.NewGuid().ToString("N") + ".example/sites/team/");

        public ConnectorTests()
        {
            // The log is set up before every test, because the SOAP test reads back what a call
            // wrote to it.
            LogFile.Configure();
        }

        private static XmlNode Parse(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        [Fact]
        public void ToXmlWritesWhatBuildReadsBack()
        {
            // The machine's local time is not UTC, so a date that loses its zone shows.
            string zone = Environment.GetEnvironmentVariable("TZ");
            // Tokyo is nine hours ahead of UTC all year, with no daylight saving, so the offset is
            // the same for both dates.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            // ClearCachedData drops the cached local zone so that the new TZ takes effect. The
            // finally block does the same after restoring TZ.
            TimeZoneInfo.ClearCachedData();
            try
            {
                TestConnector saved = new TestConnector(reporter, site, "", "");
                saved.Build(Parse("<BaseConnector Url='" + site + "' ID='list-3' Created='2024-01-31 10:00:00Z' Author='alice' " +
                    "Modified='2024-02-01 12:30:00Z' Editor='bob' ContainerID='site-1' ContainerDisplayName='Team site' />"));
                // The copy starts with a different Uri and ID, so every value asserted below must
                // have come from the XML.
                TestConnector copy = new TestConnector(reporter, new Uri("http://other.example/"), "x", "");
                copy.Build(Parse(saved.ToXml()));

                Assert.Equal(site, copy.Uri);
                Assert.Equal("list-3", copy.ID);
                // Compared as a UTC instant: a CreatedOn that had lost its zone and held 10:00 as
                // Tokyo time would convert to 01:00 and fail.
                Assert.Equal(new DateTime(2024, 1, 31, 10, 0, 0, DateTimeKind.Utc), copy.CreatedOn.ToUniversalTime());
                Assert.Equal("alice", copy.CreatedBy);
                Assert.Equal(new DateTime(2024, 2, 1, 12, 30, 0, DateTimeKind.Utc), copy.ModifiedOn.ToUniversalTime());
                Assert.Equal("bob", copy.ModifiedBy);
                Assert.Equal("site-1", copy.PersistentContainerID);
                Assert.Equal("Team site", copy.PersistentContainerDisplayName);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void ListRowsBecomeItemsOrderedByFileReference()
        {
            TestConnector list = new TestConnector(reporter, site, "list-7", "Maps");
            // Rows sit under rs:data and under Result. The test expects the z:row directly under
            // listitems, with ID 4, and the other element to be skipped, leaving three items.
            XmlNode response = Parse("<listitems xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'>" +
                "<rs:data><z:row ows_FileRef='3;#team/c.mmap' /><z:row ows_FileRef='1;#team/a.mmap' /><other /></rs:data>" +
                "<Result><z:row ows_FileRef='2;#team/b.mmap' /></Result><z:row ows_FileRef='4;#team/outside.mmap' /></listitems>");

            IList<Item> items = list.Rows(response);

            Assert.Equal(3, items.Count);
            // The input order c, a, b comes back as a, b, c, with the lookup prefixes stripped.
            Assert.Equal(new[] { "team/a.mmap", "team/b.mmap", "team/c.mmap" }, new[] { items[0].ParentFileReference, items[1].ParentFileReference, items[2].ParentFileReference });
            // Each item carries the list's reporter, the list as its container, and the list's
            // Uri.
            Assert.Same(reporter, items[0].ActivityReporter);
            Assert.Same(list, items[0].Container);
            Assert.Equal(site, items[0].Uri);
        }

        [Fact]
        public void CredentialsAreKeptPerHost()
        {
            TestConnector connector = new TestConnector(reporter, site, "", "");
            // A missing password, and then a missing name, are both expected to leave the default
            // credentials in place.
            connector.LogIn("alice", "", "corp");
            connector.LogIn("", "secret", "corp");
            Assert.Same(CredentialCache.DefaultCredentials, connector.Credentials);

            // The domain typed equals the host, and the stored credential comes back with an empty
            // Domain.
            connector.LogIn("alice", "secret", site.Host);
            NetworkCredential local = connector.Credentials.GetCredential(site, "NTLM");
            Assert.Equal("alice", local.UserName);
            Assert.Equal("secret", local.Password);
            Assert.Equal("", local.Domain);

            connector.LogIn("bob", "secret", "corp");
            // A new connector on the same host sees the last login, with domain corp, while one on
            // another host still gets the defaults. Credentials are therefore kept per host, not
            // per connector or path.
            TestConnector sameHost = new TestConnector(reporter, new Uri(site, "/sites/other/"), "", "");
            Assert.Equal("corp", sameHost.Credentials.GetCredential(site, "NTLM").Domain);
            Assert.Same(CredentialCache.DefaultCredentials, new TestConnector(reporter, new Uri("http://elsewhere.example/"), "", "").Credentials);
        }

        [Fact]
        public void SoapClientsGetWindowsCredentialsOrTheFormsCookies()
        {
            TestConnector connector = new TestConnector(reporter, site, "", "");
            connector.LogIn("alice", "secret", "corp");
            ListsService windows = new ListsService();
            connector.Authenticate(windows);
            // Windows login: the client gets BaseConnector.UserAgent, PreAuthenticate and the
            // credentials stored for the host.
            Assert.Equal(BaseConnector.UserAgent, windows.UserAgent);
            Assert.True(windows.PreAuthenticate);
            Assert.Equal("alice", windows.Credentials.GetCredential(site, "NTLM").UserName);

            connector.LoginType = BaseConnector.LoginTypes.SharePointForms;
            ListsService forms = new ListsService();
            // The log length is read first so that only the lines written by the next Authenticate
            // call are searched.
            int logged = LogFile.Read(LogFile.Path).Length;
            connector.Authenticate(forms);
            // This fresh host has no cookie container, so the client's CookieContainer stays null.
            // The reporter and the connector's Message both get the same text naming the url.
            Assert.Null(forms.CookieContainer);
            Assert.Contains("no cookie container for url " + site, reporter.Message);
            Assert.Equal(reporter.Message, connector.Message);
            string written = LogFile.Read(LogFile.Path).Substring(logged);
            // Assert.Single checks that the message appears on exactly one log line; the next
            // assert checks that it is logged at INFO level.
            Assert.Single(written.Split('\n'), line => line.Contains(reporter.Message));
            Assert.Contains("INFO  - " + reporter.Message, written);

            CookieContainer cookies = new CookieContainer();
            // The first container for a Uri is accepted, and the forms client then gets that same
            // object.
            Assert.True(TestConnector.AddCookies(site, cookies));
            connector.Authenticate(forms);
            Assert.Same(cookies, forms.CookieContainer);
            // Removed here so the static registry does not keep this test's container.
            TestConnector.RemoveCookies(site);
        }

        [Fact]
        public void TheProxyPromptAsksOnceForTheProxyCredentials()
        {
            // The default proxy is process-wide, so it is saved here and put back in finally.
            IWebProxy before = WebRequest.DefaultWebProxy;
            // The true argument makes local addresses bypass this proxy, which is why the local
            // connector below gets null.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:3128", true);
            try
            {
                Assert.Null(new TestConnector(reporter, new Uri("http://localhost/sites/team/"), "", "").Proxy());

                int prompts = 0;
                string title = null;
                // A Windows Forms timer ticks on the test thread while a modal prompt pumps
                // messages. It is never stopped inside Tick, so prompts would count a second
                // dialog if one appeared.
                System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 200 };
                user.Tick += (sender, e) =>
                {
                    // Stands in for the user who types into the prompt.
                    if (Application.OpenForms.Count == 0)
                    {
                        // Ticks with no form open, such as the ones between the two Proxy calls,
                        // do nothing.
                        return;
                    }
                    Form prompt = Application.OpenForms[Application.OpenForms.Count - 1];
                    prompts++;
                    title = prompt.Text;
                    prompt.Controls["userName"].Text = "proxyuser";
                    prompt.Controls["password"].Text = "proxypass";
                    // The domain typed equals the proxy's host, and the credential is expected
                    // back with an empty Domain, as with site credentials.
                    prompt.Controls["domain"].Text = "127.0.0.1";
                    ((Button)prompt.Controls["ok"]).PerformClick();
                };
                user.Start();
                TestConnector connector = new TestConnector(reporter, site, "", "");
                IWebProxy proxy = connector.Proxy();
                IWebProxy again = connector.Proxy();
                // Disposed before the asserts so that no later tick can run.
                user.Dispose();

                Assert.Equal(1, prompts);
                // The prompt's title names the proxy host rather than the site, so the prompt was
                // made for the proxy's address.
                Assert.Contains("127.0.0.1", title);
                // The first call returns the default proxy object itself; the typed credentials
                // are then read from the second call's result.
                Assert.Same(WebRequest.DefaultWebProxy, proxy);
                NetworkCredential credential = again.Credentials.GetCredential(site, "Basic");
                Assert.Equal("proxyuser", credential.UserName);
                Assert.Equal("proxypass", credential.Password);
                Assert.Equal("", credential.Domain);
            }
            finally
            {
                WebRequest.DefaultWebProxy = before;
            }
        }

        [Fact]
        public void ANewUriResetsTheStateAndTheContainerGivesIdAndName()
        {
            // The contained list takes its Uri from the container and reads the container's ID and
            // name.
            TestConnector container = new TestConnector(reporter, site, "site-1", "Team site");
            TestConnector list = new TestConnector(reporter, container, "list-7");
            Assert.Equal(site, list.Uri);
            Assert.Equal("site-1", list.DynamicContainerID);
            Assert.Equal("Team site", list.DynamicContainerDisplayName);
            Assert.False(list.DynamicContainerIDMatchesPersistentContainerID);

            // A new Uri is expected to clear the display name, login and authorization, and to
            // leave Success true. The list's container name follows at once.
            container.Uri = new Uri("http://other.example/");
            Assert.Equal("", container.DisplayName);
            Assert.Equal("", list.DynamicContainerDisplayName);
            Assert.False(container.IsLoggedIn);
            Assert.False(container.IsAuthorized);
            Assert.True(container.Success);
            // Assert.Throws requires exactly Exception, not a subclass, so a null Uri must raise a
            // plain Exception.
            Assert.Throws<Exception>(() => container.Uri = null);
        }

        [Fact]
        public void RegistriesHoldOneEntryPerKey()
        {
            // Operations are keyed by their user state. A second operation with the same state is
            // refused, and Resolve finds the operation from its state.
            Authorization state = new Authorization();
            AsyncOperation operation = AsyncOperationManager.CreateOperation(state);
            AsyncOperation other = AsyncOperationManager.CreateOperation("plain state");
            Assert.True(TestConnector.AddOperation(operation));
            Assert.False(TestConnector.AddOperation(AsyncOperationManager.CreateOperation(state)));
            Assert.Same(operation, TestConnector.Resolve(state));
            Assert.Same(state, TestConnector.AuthorizationOf(operation));
            // getAuthorization gives null both for an operation whose state is not an
            // Authorization and for null.
            Assert.Null(TestConnector.AuthorizationOf(other));
            Assert.Null(TestConnector.AuthorizationOf(null));
            TestConnector.RemoveOperation(operation);
            Assert.Null(TestConnector.Resolve(state));

            Assert.True(TestConnector.AddTest(site));
            // A Uri on the same host with a different path counts as the same active test, so it
            // is refused until the first is removed.
            Assert.False(TestConnector.AddTest(new Uri(site, "/other/")));
            TestConnector.RemoveTest(site);
            Assert.True(TestConnector.AddTest(site));
            TestConnector.RemoveTest(site);

            Assert.True(TestConnector.AddCookies(site, new CookieContainer()));
            // Cookie containers are keyed by the full Uri instead. The same Uri is refused a
            // second container, but another path on that host is accepted.
            Assert.False(TestConnector.AddCookies(site, new CookieContainer()));
            Assert.True(TestConnector.AddCookies(new Uri(site, "/other/"), new CookieContainer()));
            TestConnector.RemoveCookies(site);
            TestConnector.RemoveCookies(new Uri(site, "/other/"));
        }

        [Fact]
        public void WebExceptionsAreSortedByTheirStatus()
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so that
            // HttpListener can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string root = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add(root);
            server.Start();
            // The server answers each request with the status code named by its path, so /401
            // returns 401. Stopping or closing the server makes GetContext throw, and the catches
            // end the thread quietly.
            Thread answering = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = server.GetContext();
                        context.Response.StatusCode = int.Parse(context.Request.Url.AbsolutePath.Trim('/'));
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            });
            answering.Start();
            try
            {
                TestConnector connector = new TestConnector(reporter, site, "", "");
                Func<string, WebException> request = url =>
                {
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                    // With Proxy set to null the requests go straight to the loopback server,
                    // whatever the default proxy is.
                    webRequest.Proxy = null;
                    try
                    {
                        webRequest.GetResponse().Close();
                        return null;
                    }
                    catch (WebException error)
                    {
                        return error;
                    }
                };

                // Both 401 and 403 count as not authorized; 404 does not.
                Assert.True(connector.NotAuthorized(request(root + "401")));
                Assert.True(connector.NotAuthorized(request(root + "403")));
                Assert.False(connector.NotAuthorized(request(root + "404")));
                Assert.True(TestConnector.NotFound(request(root + "404")));
                Assert.False(TestConnector.NotFound(request(root + "500")));
                // 407 is recognised only as a proxy refusal, and 401 is not taken for one.
                Assert.True(TestConnector.ProxyNotAuthorized(request(root + "407")));
                Assert.False(TestConnector.ProxyNotAuthorized(request(root + "401")));
                Assert.Equal(HttpStatusCode.InternalServerError, TestConnector.StatusOf(request(root + "500")));

                // With the server stopped, the request fails before any HTTP response arrives. Its
                // status is therefore not ProtocolError, StatusOf is expected to give
                // HttpStatusCode.Unused, and every check answers false.
                server.Stop();
                WebException refused = request(root + "500");
                Assert.NotEqual(WebExceptionStatus.ProtocolError, refused.Status);
                Assert.Equal(HttpStatusCode.Unused, TestConnector.StatusOf(refused));
                Assert.False(connector.NotAuthorized(refused));
                Assert.False(TestConnector.NotFound(refused));
                Assert.False(TestConnector.ProxyNotAuthorized(refused));
            }
            finally
            {
                server.Close();
                // Close ends the pending GetContext, so Join returns once the thread has left its
                // loop.
                answering.Join();
            }
        }
    }
}
