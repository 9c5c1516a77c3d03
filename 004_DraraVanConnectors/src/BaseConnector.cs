using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.Services.Protocols;

using DraraVan.Utilities;

namespace DraraVan.Connectors
{
	/// <summary>
	/// BaseConnector is the base class for
	/// all of the SharePoint Connector classes.
	/// </summary>
	public class BaseConnector
	{

		#region Structures

		// this structure combines the option flag and option value,
		// which are specified in an INTERNET_PER_CONN_OPTION_LIST
		// structure
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
			public struct InternetConnectionOption
			{
				private static readonly int Size;
				public PerConnOption m_Option;

				[StructLayout(LayoutKind.Explicit)]
				public struct InternetConnectionOptionValue
				{
					// system time is used for
					// INTERNET_PER_CONN_AUTOCONFIG_LAST_DETECT_TIME
					// and can be converted to FILETIME if necessary
					[FieldOffset(0)]
					public System.Runtime.InteropServices.ComTypes.FILETIME m_FileTime;
					[FieldOffset(0)]
					public int m_Int;
					// used for INTERNET_PER_CONN_AUTOCONFIG_URL and
					// INTERNET_PER_CONN_PROXY_SERVER and
					// INTERNET_PER_CONN_PROXY_BYPASS
					[FieldOffset(0)]
					public IntPtr m_StringPtr;
				}
				public InternetConnectionOptionValue m_Value;

				static InternetConnectionOption()
				{
					Size = Marshal.SizeOf(typeof(InternetConnectionOption));
				}
			}
		
		// all available options to query or set
		// everything except INTERNET_PER_CONN_FLAGS specifies
		// the Value member of the INTERNET_PER_CONN_OPTION_LIST contains
		// string data (LPTSTR)
		public enum PerConnOption
		{
			INTERNET_PER_CONN_FLAGS = 1, // Sets or retrieves the connection type. The Value member will contain one or more of the values from PerConnFlags
			INTERNET_PER_CONN_PROXY_SERVER = 2, // Sets or retrieves a string containing the proxy servers.
			INTERNET_PER_CONN_PROXY_BYPASS = 3, // Sets or retrieves a string containing the URLs that do not use the proxy server.
			INTERNET_PER_CONN_AUTOCONFIG_URL = 4,
			// Sets or retrieves a string containing the URL to the automatic configuration script.
		}

		// used in INTERNET_PER_CONN_FLAGS
		[Flags]
		public enum PerConnFlags
		{
			PROXY_TYPE_DIRECT = 0x00000001, // direct to net
			PROXY_TYPE_PROXY = 0x00000002, // via named proxy
			PROXY_TYPE_AUTO_PROXY_URL = 0x00000004, // autoproxy URL
			PROXY_TYPE_AUTO_DETECT = 0x00000008  // use autoproxy detection
		}

		// this structure is a special list used by
		// InternetQueryOption() and InternetSetOption() to get/set
		// per connection option values. it is used in conjunction
		// with the INTERNET_OPTION_PER_CONNECTION_OPTION flag.
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
			public struct InternetPerConnOptionList
			{
				public int dwSize;               // size of the INTERNET_PER_CONN_OPTION_LIST struct
				public IntPtr szConnection;      // connection name to set/query options
				public int dwOptionCount;        // number of options to set/query
				public int dwOptionError;        // on error, which option failed
				public IntPtr options;
			}

		#endregion

		#region Delegates

		public delegate void DraraVanSharePointCallback(object sender);
		public delegate void DraraVanSharePointCallback2(object sender, Object data);

		#endregion

		#region Enums

		public enum InternetOption : uint
		{
			INTERNET_OPTION_PER_CONNECTION_OPTION = 75
		}

		public enum ErrorCodes
		{
			Unknown,
			MaximumLoginAttempts
		}

		public enum LoginResults
		{
			Unknown,
			LoggedIn,
			Unauthorized,
			NoInternet
		}

		public enum LoginTypes
		{
			Unknown,
			WindowsAuthentication,
			SharePointForms
		}

		#endregion

		#region Const

		public const string cAsyncIDSeparator = ":";

		public const string cProxyTest = "http://www.vendor-home.example/";

		public const string cDone = "Done";

		// xml

		public const string cID = "ID";
		public const string cCreatedOn = "Created";
		public const string cCreatedBy = "Author";
		public const string cModifiedOn = "Modified";
		public const string cModifiedBy = "Editor";
		public const string cTitle = "Title";
		public const string cDescription = "Description";
		public const string cContainerID = "ContainerID";
		public const string cContainerDisplayName = "ContainerDisplayName";
		public const string cFieldRef = "FieldRef";
		public const string cType = "Type";
		public const string cValue = "Value";
		public const string cName = "Name";
		public const string cUrl = "Url";
		public const string cFSObjType = "FSObjType";

		// url refs

		protected const string cWSSUserGroupASMX = @"_vti_bin/UserGroup.asmx";
		protected const string cWSSListsASMX = @"_vti_bin/lists.asmx";
		protected const string cWSSViewsASMX = @"_vti_bin/views.asmx";
		protected const string cWSSSearchASMX = @"_vti_bin/search.asmx";
		protected const string cWSSSPSearchASMX = @"_vti_bin/spsearch.asmx";
		protected const string cWSSImagingASMX = @"_vti_bin/imaging.asmx";
		
		protected const string cLayouts = @"_layouts";

		protected const int MAXITEMCHUNK = 100;

		#endregion

		#region Data Members

		public static string _sUserAgent = "DraraVan/1.0";

		protected static Dictionary<string, string> sActiveTests = new Dictionary<string, string>();

		protected static Dictionary<string, ICredentials> sCredentials = new Dictionary<string, ICredentials>();

		protected bool mSilentFail;
		protected static bool sIsProxyAuthorized = true;

		protected bool mIsAuthorized;
		protected Uri mUri;
		protected bool mIsLoggedIn;

		protected BaseConnector mContainer;

		protected bool mExists;

		protected bool mCancelled;

		protected static NetworkCredential sProxyCredentials = null;

		protected ErrorCodes mErrorCode;

		#endregion

		#region Properties

		public static string UserAgent
		{
			get { return _sUserAgent; }
			set { _sUserAgent = value; }
		}

		#region Credentials Management

		protected static bool HasActiveTest(Uri uri)
		{
			lock (sActiveTests)
			{
				return sActiveTests.ContainsKey(uri.Host);
			}
		}

		protected static bool AddActiveTest(Uri uri)
		{
			lock (sActiveTests)
			{
				// Returns false when a test is already running for this host so a caller can avoid
				// starting a second one concurrently.
				if (sActiveTests.ContainsKey(uri.Host))
				{
					return false;
				}
				sActiveTests[uri.Host] = uri.ToString();
				return true;
			}
		}

		protected static void RemoveActiveTest(Uri uri)
		{
			lock (sActiveTests)
			{
				if (sActiveTests.ContainsKey(uri.Host))
				{
					sActiveTests.Remove(uri.Host);
				}
			}
		}

		protected static bool HasCredentials(Uri uri)
		{
			lock (sCredentials)
			{
				return sCredentials.ContainsKey(uri.Host);
			}
		}

		protected static void AddCredentials(Uri uri, ICredentials credentials)
		{
			lock (sCredentials)
			{
				sCredentials[uri.Host] = credentials;
			}
		}

		protected static void RemoveCredentials(Uri uri)
		{
			lock (sCredentials)
			{
				if (sCredentials.ContainsKey(uri.Host))
				{
					sCredentials.Remove(uri.Host);
				}
			}
		}

		protected static ICredentials GetCredentials(Uri uri)
		{
			// Falls back to the signed-in Windows identity when nothing is stored for the host.
			ICredentials credentials = CredentialCache.DefaultCredentials;
			lock (sCredentials)
			{
				if (sCredentials.ContainsKey(uri.Host))
				{
					credentials = sCredentials[uri.Host];
				}
			}
			return credentials;
		}

		#endregion

		#region Cookie Container Management

		protected static Hashtable sAuthenticationCookieContainers = new Hashtable();

		protected static bool AddCookieContainer(Uri uri, CookieContainer cc)
		{
			lock (sAuthenticationCookieContainers)
			{
				// Unlike credentials, cookie containers are keyed by the full Uri, and an existing
				// container is never replaced; remove it first to register a new one.
				if (sAuthenticationCookieContainers.ContainsKey(uri))
				{
					return false;
				}
				sAuthenticationCookieContainers[uri] = cc;
				return true;
			}
		}

		protected static void RemoveCookieContainer(Uri uri)
		{
			lock (sAuthenticationCookieContainers)
			{
				if (sAuthenticationCookieContainers.ContainsKey(uri))
				{
					sAuthenticationCookieContainers.Remove(uri);
				}
			}
		}

		#endregion

		#region AsyncOperation Management

		// This dictionary holds a list of asynchronous operations.  The key is the
		// userSuppliedState value and the value is the AsyncOperation instance.
		private static Hashtable sAsyncOperations = new Hashtable();

		// AddAsyncOperation() adds the async operation to the list of operations.  If the 
		// operation already exists then false is returned.
		protected static bool AddAsyncOperation(AsyncOperation op)
		{
			// only one operation per userSuppliedState value is allowed
			lock (sAsyncOperations)
			{
				// Only one operation per user state is allowed, and the state object is the key,
				// so keys compare by the state object's own Equals and GetHashCode.
				if (sAsyncOperations.ContainsKey(op.UserSuppliedState))
					return false;

				// store the operation on the dictionary with the userSuppliedState as
				// the key
				sAsyncOperations[op.UserSuppliedState] = op;

				return true;
			}
		}

		// RemoveAsyncOperation() removes the async operation from the list of async
		// operations if it exists.
		protected static void RemoveAsyncOperation(AsyncOperation op)
		{
			lock (sAsyncOperations)
			{
				if (sAsyncOperations.ContainsKey(op.UserSuppliedState))
					sAsyncOperations.Remove(op.UserSuppliedState);
			}
		}

		// ResolveUserState() resolves the userSuppliedState value to the 
		// AsyncOpeation instance on the dictionary.
		protected static AsyncOperation ResolveUserState(object key)
		{
			lock (sAsyncOperations)
			{
				if (sAsyncOperations.Contains(key))
				{
					return sAsyncOperations[key] as AsyncOperation;
				}
				else
				{
					return null;
				}
			}
		}

		protected static UserStates.Authorization getAuthorization(AsyncOperation op)
		{
			if (op == null)
			{
				return null;
			}
			lock (sAsyncOperations)
			{
				// The type test is done under the lock; the state object belongs to the operation
				// and is not copied.
				if (op.UserSuppliedState is UserStates.Authorization)
				{
					return op.UserSuppliedState as UserStates.Authorization;
				}
				else
				{
					return null;
				}
			}
		}

		#endregion

		public static bool IsProxyAuthorized
		{
			get { return sIsProxyAuthorized; }
			set { sIsProxyAuthorized = value; }
		}

		protected static bool IsProxyNotAuthorizedException(WebException webex)
		{
			// Only protocol errors carry an HTTP response; timeouts, DNS or connect failures
			// return false here.
			if (webex.Status == WebExceptionStatus.ProtocolError)
			{
				if (webex.Response is HttpWebResponse)
				{
					HttpWebResponse httpResponse = (webex.Response as HttpWebResponse);
					return httpResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired;
				}
				return false;
			}
			else
			{
				return false;
			}
		}

		protected static bool IsNotFoundException(WebException webex)
		{
			if (webex.Status == WebExceptionStatus.ProtocolError)
			{
				if (webex.Response is HttpWebResponse)
				{
					HttpWebResponse httpResponse = (webex.Response as HttpWebResponse);
					return httpResponse.StatusCode == HttpStatusCode.NotFound;
				}
				return false;
			}
			else
			{
				return false;
			}
		}

		protected static HttpStatusCode GetHttpStatusCode(WebException webex)
		{
			if (webex.Status == WebExceptionStatus.ProtocolError)
			{
				if (webex.Response is HttpWebResponse)
				{
					HttpWebResponse httpResponse = (webex.Response as HttpWebResponse);
					return httpResponse.StatusCode;
				}
				// Unused stands for "no HTTP status available", both for non-protocol errors and
				// non-HTTP responses.
				return HttpStatusCode.Unused;
			}
			else
			{
				return HttpStatusCode.Unused;
			}
		}

		public IActivityReporter ActivityReporter
		{
			get
			{
				return mActivityReporter;
			}
			set
			{
				mActivityReporter = value;
			}
		}

		/// <summary>
		/// Credentials returns the specified network credentials or
		/// the default credentials if there are no credentials
		/// </summary>
		public ICredentials Credentials
		{
			get
			{
				ICredentials credentials = CredentialCache.DefaultCredentials;
				// Without a Uri there is no host to look up, so the default Windows credentials
				// are returned.
				if (mUri != null)
				{
					ICredentials tmp = GetCredentials(mUri);
					if (tmp != null)
					{
						credentials = tmp;
					}
				}
				return credentials;
			}
		}

		/// <summary>
		/// SilentFail is a flag used during exception handling
		/// to display exceptions to the user and allow the user
		/// to cancel a multi-selection operation or hide the
		/// error from the user.
		///
		/// The SilentFail is also used after an exception occurs
		/// and the operation has already been cancelled.
		/// </summary>
		public bool SilentFail
		{
			get
			{
				return mSilentFail;
			}
			set
			{
				mSilentFail = value;
			}
		}

		/// <summary>
		/// IsAuthorized means that the login credentials which include
		/// any passwords have been verified as correct by the SharePoint
		/// virtual server for the object referenced by Uri
		/// </summary>
		public bool IsAuthorized
		{
			get
			{
				return mIsAuthorized;
			}
		}

		/// <summary>
		/// Uri is the uri of the listed item(s)
		/// </summary>
		virtual public Uri Uri
		{
			get
			{
				return mUri;
			}
			set
			{
				// Setting a new Uri clears login state and cached names so nothing from the
				// previous address is reported for the new one; null is rejected because later
				// code builds URLs and dictionary keys from it.
				if (value != null)
				{
					mUri = value;
					mIsLoggedIn = false;
					mIsAuthorized = false;
					mDisplayName = "";
					mDescription = "";
					mExists = false;
					mSuccess = true;
				}
				else
				{
					throw new Exception("Cannot set Uri to null value");
				}
			}
		}

		/// <summary>
		/// HasUri returns true if mUri != null
		/// </summary>
		public bool HasUri
		{
			get
			{
				return mUri != null;
			}
		}

		/// <summary>
		/// CreatedOn is the date/time the item was created
		/// Only available for site, list, library, folder, item & file
		/// </summary>
		public DateTime CreatedOn
		{
			get
			{
				return mCreatedOn;
			}
		}

		/// <summary>
		/// CreatedBy is the name of user who created the item
		/// Only available for site, list, library, folder, item & file
		/// </summary>
		public string CreatedBy
		{
			get
			{
				return mCreatedBy;
			}
		}

		/// <summary>
		/// ModifiedOn is the date/time the item was modified
		/// Only available for site, list, library, folder, item & file
		/// </summary>
		public DateTime ModifiedOn
		{
			get
			{
				return mModifiedOn;
			}
		}

		/// <summary>
		/// ModifiedBy is the name of user who modified the item
		/// Only available for site, list, library, folder, item & file
		/// </summary>
		public string ModifiedBy
		{
			get
			{
				return mModifiedBy;
			}
		}

		virtual public Uri DisplayUri
		{
			get
			{
				return null;
			}
		}

		virtual public Uri EditUri
		{
			get
			{
				return null;
			}
		}

		virtual public Uri CreateUri
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// LoginType is the type of logging in
		/// </summary>
		public LoginTypes LoginType
		{
			get
			{
				return mLoginType;
			}
			set
			{
				mLoginType = value;
			}
		}

		/// <summary>
		/// IsLoggedIn is true if the ValidateService function was successful
		///	IsLoggedIn is true if the Getting the properties was successful
		/// Only available for site, list, library, folder, item & file
		/// </summary>
		public bool IsLoggedIn
		{
			get
			{
				return mIsLoggedIn;
			}
		}

		/// <summary>
		/// ID is the GUID of the list or library or item
		/// or a renaming of the BaseID for sites but appended with the list type
		/// Only available for list, library, item & file
		/// </summary>
		public string ID
		{
			get
			{
				return mID;
			}
		}

		/// <summary>
		/// DisplayName is the display name of the sub-web site,
		/// list, list item (row) or filename without the extension
		/// </summary>
		public string DisplayName
		{
			get
			{
				return mDisplayName;
			}
		}

		/// <summary>
		/// Container is the site that the item(s) are in
		/// </summary>
		public BaseConnector Container
		{
			get
			{
				return mContainer;
			}
			set
			{
				mContainer = value;
			}
		}

		public string PersistentContainerID
		{
			get
			{
				return mPersistentContainerID;
			}
		}

		public string DynamicContainerID
		{
			get
			{
				// The live container's ID wins over the saved one; the saved ID is used only when
				// no container object is attached.
				if (mContainer != null)
				{
					return mContainer.ID;
				}
				return mPersistentContainerID;
			}
		}

		public bool DynamicContainerIDMatchesPersistentContainerID
		{
			get
			{
				// With no container attached there is nothing to compare, so this reports false
				// even though DynamicContainerID equals the persistent ID then.
				if (mContainer == null)
				{
					return false;
				}
				return mContainer.ID == mPersistentContainerID;
			}
		}

		public string PersistentContainerDisplayName
		{
			get
			{
				return mPersistentContainerDisplayName;
			}
		}

		public string DynamicContainerDisplayName
		{
			get
			{
				if (mContainer != null)
				{
					return mContainer.DisplayName;
				}
				return mPersistentContainerDisplayName;
			}
		}
	 
		/// <summary>
		/// Description is the description of the list object if the
		/// object type is a list, folder or library
		/// Only available for site, list, library or folder
		/// </summary>
		public string Description
		{
			get
			{
				return mDescription;
			}
		}

		/// <summary>
		/// Exists is true if ValidateService raised an exception
		/// with the description that the list did not exist.
		/// Otherwise Exists cannot be trusted.
		/// </summary>
		public bool Exists
		{
			get
			{
				return mExists;
			}
		}

		/// <summary>
		/// Success is true if an Async call completed
		/// </summary>
		public bool Success
		{
			get
			{
				return mSuccess;
			}
		}

		/// <summary>
		/// Cancelled is true if an Async call cancelled
		/// </summary>
		public bool Cancelled
		{
			get
			{
				return mCancelled;
			}
		}

		/// <summary>
		/// HttpStatusCode is the http status code returned by
		/// WebExceptions
		/// </summary>
		public HttpStatusCode HttpStatusCode
		{
			get
			{
				return mHttpStatusCode;
			}
		}

		/// <summary>
		/// ErrorCode is an error code for any number of errors
		/// This is particular for a SharePoint site or web object,
		/// since:
		/// 1. An http 500 error code just means that the web
		///    site's web server is not built to authorize all
		///    users and that the only logged in user was not
		///    authorized to get the web server's URI.
		///    
		/// 2. It MIGHT even mean that the web site's web service
		///    will be returning error codes as part of the response
		///    (try editing hostHeader to a bogus machine name
		///     see what you get for error messages).
		///
		/// 3. The web site might have been configured to throw
		///    uncaught exceptions for security reasons.  Since
		///    it could convey too much information back to the user.
		/// </summary>
		public ErrorCodes ErrorCode
		{
			get
			{
				return mErrorCode;
			}
			set
			{
				mErrorCode = value;
			}
		}

		/// <summary>
		/// Message is any message returned with the content.  It is usually
		/// an error or exception message
		/// </summary>
		public string Message
		{
			get
			{
				return mMessage;
			}
			set
			{
				mMessage = value;
				// The message is forwarded to the reporter on each set, so setting Message both
				// stores and shows it.
				if (mActivityReporter != null)
				{
					mActivityReporter.Message = mMessage;
				}
			}
		}

		/// <summary>
		/// LastGetDateTime returns the last time a Get operation completed
		/// </summary>
		public DateTime LastGetDateTime
		{
			get
			{
				return _lastGetDateTime;
			}
		}

		/// <summary>
		/// LastReadDateTime returns the last time a Read, Open or Load operation completed
		/// </summary>
		public DateTime LastReadDateTime
		{
			get
			{
				return _lastReadDateTime;
			}
		}

		public Object UserData
		{
			set;
			get;
		}

		public Object DataContext
		{
			set;
			get;
		}

		public Object ViewContext
		{
			set;
			get;
		}

		#endregion

		#region Data Members

		/// <summary>
		/// BaseConnector
		/// mActivityReporter is a call used to report exceptions,
		/// conditions and completion of threads
		/// </summary>
		protected IActivityReporter mActivityReporter = new ActivityReporter();

		/// <summary>
		/// BaseConnector
		/// mCredentials is the credentials of the user logged in
		/// </summary>
		private ICredentials mCredentials = CredentialCache.DefaultCredentials;

		/// <summary>
		/// BaseConnector
		/// mCreatedOn is the date/time the site was created
		/// </summary>
		protected DateTime mCreatedOn = DateTime.MinValue;

		/// <summary>
		/// BaseConnector
		/// mCreatedBy is the name of account that created this thing
		/// </summary>
		protected string mCreatedBy = "";

		/// <summary>
		/// BaseConnector
		/// mModifiedOn is the date/time the site was modified
		/// </summary>
		protected DateTime mModifiedOn = DateTime.MinValue;

		/// <summary>
		/// BaseConnector
		/// mModifiedBy is the name of account that modified this thing
		/// </summary>
		protected string mModifiedBy = "";

		/// <summary>
		/// BaseConnector
		/// Login Type - Windows (NTLM) or Forms authentication
		/// if you are using 'FBA'
		/// </summary>
		protected LoginTypes mLoginType = LoginTypes.WindowsAuthentication;

		/// <summary>
		/// BaseConnector
		/// GUID of this type of SharePoint Thing
		/// </summary>
		protected string mID = "";

		/// <summary>
		/// BaseConnector
		/// Name of list - displayed in UI, shorter and nicer name
		/// </summary>
		protected string mDisplayName = "";

		/// <summary>
		/// BaseConnector
		/// The site that this list is in
		/// </summary>
		protected string mPersistentContainerID = "";

		/// <summary>
		/// BaseConnector
		/// The display name of the container, such as a site title.
		/// This is persistent data that is saved with serialization and
		/// should never be set to null since it should be the best name
		/// that the user knows to identify it as.  For a site, it should be
		/// the container's title.
		/// </summary>
		protected string mPersistentContainerDisplayName = "";

		/// <summary>
		/// BaseConnector
		/// Desciption of list - for when the users hover over a list
		/// </summary>
		protected string mDescription = "";

		/// <summary>
		/// BaseConnector
		/// True if last call was successful
		/// </summary>
		protected bool mSuccess = true;

		/// <summary>
		/// BaseConnector
		/// HttpStatusCode of the last http communication.
		/// </summary>
		protected HttpStatusCode mHttpStatusCode = HttpStatusCode.OK;

		/// <summary>
		/// BaseConnector
		/// Message is any message returned with the content.  It is usually
		/// an error or exception message
		/// </summary>
		protected string mMessage = "";

		/// <summary>
		/// BaseConnector
		/// mLastGetDateTime returns the last time a Get operation completed
		/// </summary>
		protected DateTime _lastGetDateTime = DateTime.MinValue;

		/// <summary>
		/// BaseConnector
		/// mLastReadDateTime returns the last time a Read operation completed
		/// </summary>
		protected DateTime _lastReadDateTime = DateTime.MinValue;


		#endregion

		#region Constructors

		public BaseConnector(IActivityReporter activityReporter, BaseConnector container)
		{

			mActivityReporter = activityReporter;
			mContainer = container;
			// The container is dereferenced at once, so it must not be null for this constructor.
			mUri = mContainer.Uri;

		}

		public BaseConnector(IActivityReporter activityReporter, BaseConnector container, string id)
			: this(
			 activityReporter,
			container)
		{
			mID = id;
		}

		/// <summary>
		/// This constructor does not call build, so the node is not read here; a derived class
		/// reads what it needs from it.
		/// </summary>
		public BaseConnector(IActivityReporter activityReporter, BaseConnector container, XmlNode node)
		{
			mActivityReporter = activityReporter;
			mContainer = container;
			mUri = mContainer.Uri;
		}

		public BaseConnector(IActivityReporter activityReporter, Uri uri)
		{
			mActivityReporter = activityReporter;
			mUri = uri;
		}

		public BaseConnector(IActivityReporter activityReporter, LoginTypes loginType, Uri uri)
		{
			mActivityReporter = activityReporter;
			mLoginType = loginType;
			mUri = uri;
		}

		public BaseConnector(IActivityReporter activityReporter, LoginTypes loginType, Uri uri, string id)
		{
			mActivityReporter = activityReporter;
			mLoginType = loginType;
			mUri = uri;
			mID = id;
		}

		#endregion

		#region Methods

		public void Reset()
		{
			mSuccess = true;
			mCancelled = false;
			mHttpStatusCode = HttpStatusCode.OK;
		}

		/// <summary>
		/// Build the object from the XML representation
		/// Since the BaseClass has read/write permissions,
		/// we need to know what object type was injected
		/// so that the object can be reset if it turns out
		/// that class() != typeof(this) in the class this
		/// build was called
		/// </summary>
		/// <param name="node">XmlNode</param>
		protected virtual void build(XmlNode node)
		{

			// Get all the attributes of this item
			XmlAttributeCollection attributes = node.Attributes;

			// Retrieve the default Properties
			// All SharePoint list items have these properties except for
			// media attachments which don't even have any row data or
			// attributes

			XmlNode uri = attributes.GetNamedItem(cUrl);
			XmlNode id = attributes.GetNamedItem(cID);
			XmlNode createdOn = attributes.GetNamedItem(cCreatedOn);
			XmlNode createdBy = attributes.GetNamedItem(cCreatedBy);
			XmlNode modifiedOn = attributes.GetNamedItem(cModifiedOn);
			XmlNode modifiedBy = attributes.GetNamedItem(cModifiedBy);
			XmlNode containerID = attributes.GetNamedItem(cContainerID);
			XmlNode containerDisplayName = attributes.GetNamedItem(cContainerDisplayName);

			// some XML construction and identification sets these
			// to empty or null (which is why all must be checked)

			mUri = uri == null ? null : new Uri(uri.Value);
			mID = id == null ? "" : id.Value;
			// DateTime.Parse uses the current culture, while toXml writes dates as UTC with
			// DateTime.ToString; reading on a machine with another culture can throw a
			// FormatException. A date without a zone is read as UTC, as toXml writes it.
			mCreatedOn = createdOn == null ? DateTime.MinValue : DateTime.Parse(createdOn.Value, null, System.Globalization.DateTimeStyles.AssumeUniversal);
			mCreatedBy = createdBy == null ? "" : createdBy.Value;
			mModifiedOn = modifiedOn == null ? DateTime.MinValue : DateTime.Parse(modifiedOn.Value, null, System.Globalization.DateTimeStyles.AssumeUniversal);
			mModifiedBy = modifiedBy == null ? "" : modifiedBy.Value;
			mPersistentContainerID = containerID == null ? "" : containerID.Value;
			mPersistentContainerDisplayName = containerDisplayName == null ? "" : containerDisplayName.Value;
		}

		/// <summary>
		/// Initializes the flags that store the state of the
		/// Asynchronous calls - so that it appears that no
		/// exceptions or conditions exists
		/// </summary>
		protected void initializeCallStates()
		{
			mSuccess = true;
			mCancelled = false;
		}

		/// <summary>
		/// generateURL helper function to generate the url
		/// for the various web service URL's
		/// </summary>
		protected string generateURL(Uri uri, string suffix)
		{
			string url = uri.AbsoluteUri + suffix;
			// remove spaces in file references to be %20 escape characters
			url = url.Replace(" ", "%20");
			return url;
		}

		/// <summary>
		/// generateProxy generates creds based on whatever is cached
		/// in the HTTP session.
		/// </summary>
		/// <returns></returns>
		protected IWebProxy generateProxy()
		{
			// System.Net.WebProxy.GetDefaultProxy() <= This is not supported in .NET 2.0
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			if (proxy != null)
			{
				// Proxy credentials are static and kept once set, so the user is asked only on the
				// first call per process; every later connector reuses them for any proxy.
				if (sProxyCredentials == null)
				{
					// GetProxy returns the destination itself when no proxy applies, which is how
					// the equality check below detects a direct connection.
					Uri test = proxy.GetProxy(mUri);
					if (test.Equals(mUri))
					{
						// no proxy required
						return null;
					}
					WindowsLogin proxyLogin = new WindowsLogin(test);
					// If the prompt does not return OK, sProxyCredentials stays null and the proxy
					// is sent with null credentials; the prompt will appear again on the next
					// call.
					if (WindowsLogin.eCredentialsResult.OK == proxyLogin.GetCredentials())
					{
						// An empty password means the user accepted without typing one, so the
						// signed-in Windows identity is used for the proxy instead.
						if (proxyLogin.Password != null && proxyLogin.Password.Length > 0)
						{
							createTemporaryProxyCredentials(test, proxyLogin.Name, proxyLogin.Password, proxyLogin.Domain);
						}
						else
						{
							sProxyCredentials = CredentialCache.DefaultNetworkCredentials;
						}
					}
				}
				// This runs even when credentials were just created, and sets them on the shared
				// default proxy object, so it affects every request using
				// WebRequest.DefaultWebProxy.
				proxy.Credentials = sProxyCredentials;
			}
			return proxy;
		}

		protected virtual XmlNode generateNode(string name, string innerXml)
		{
			XmlDocument xmlDoc = new XmlDocument();
			XmlNode node = xmlDoc.CreateNode(System.Xml.XmlNodeType.Element, name, "");
			// InnerXml is parsed, so innerXml must be well-formed XML and not plain text; the node
			// is not attached to its document.
			node.InnerXml = innerXml;
			return node;
		}

		/// <summary>
		/// set Authentication sets the SharePoint Web Service so that
		/// it passes the
		/// </summary>
		/// <param name="ws">SoapHttpClientProtocol</param>
		protected void setAuthentication(SoapHttpClientProtocol ws)
		{
			ws.UserAgent = _sUserAgent;
			if (mLoginType == LoginTypes.SharePointForms)
			{
				// Forms login depends on a cookie container registered for the exact Uri key;
				// Hashtable compares Uri by value, so a different path or trailing slash misses.
				if (sAuthenticationCookieContainers.ContainsKey(mUri) == true)
				{
					ws.CookieContainer = sAuthenticationCookieContainers[mUri] as CookieContainer;
				}
				else
				{
					// No exception is raised here: the service is left without cookies or
					// credentials and the call is expected to fail with an authorization error
					// later.
					Message = String.Format("Login type is 'SharePoint Form' but there is no cookie container for url {0}", mUri.ToString());
					Logger.LogMessage(String.Format("Login type is 'SharePoint Form' but there is no cookie container for url {0}", mUri.ToString()));
				}
			}
			else
			{
				// Windows login sends credentials on the first request instead of waiting for a
				// 401 challenge.
				ws.PreAuthenticate = true;
				ws.Credentials = this.Credentials;
			}
		}

		protected void setAuthentication(WebRequest webRequest)
		{
			webRequest.PreAuthenticate = true;
			webRequest.Credentials = this.Credentials;
		}

		/// <summary>
		/// Create Network Credentials prompts the system for credentials
		/// if there were none specified.  This uses the userName, password
		/// and possibly domain which have been read from the data store
		/// but have not been validated yet.
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="name"></param>
		/// <param name="password"></param>
		/// <param name="domain"></param>
		protected static void createTemporaryProxyCredentials(Uri uri, string name, string password, string domain)
		{
			Logger.EnteringMethod();

			// An empty name or password leaves any earlier credentials unchanged rather than
			// clearing them.
			if (name == null || name.Length == 0)
			{
				return;
			}
			if (password == null || password.Length == 0)
			{
				return;
			}
			string theDomain = domain;
			// When the domain given equals the host name it is treated as a local machine account
			// and the domain is dropped, e.g. host "srv1" with domain "srv1" gives an empty
			// domain.
			if (uri.Host == domain)
			{
				theDomain = "";
			}
			sProxyCredentials = new NetworkCredential(name, password, theDomain);
			Logger.ExitingMethod();
		}

		protected static void createTemporaryCredentials(Uri uri, string name, string password, string domain)
		{
			Logger.EnteringMethod();

			// An empty name or password stores nothing, so GetCredentials keeps falling back to
			// the default Windows credentials for this host.
			if (name == null || name.Length == 0)
			{
				return;
			}
			if (password == null || password.Length == 0)
			{
				return;
			}
			string theDomain = domain;
			if (uri.Host == domain)
			{
				theDomain = "";
			}
			NetworkCredential credentials = new NetworkCredential(name, password, theDomain);
			// Credentials are keyed by host only, so every site and port on the same host shares
			// them and a later call replaces the earlier one.
			BaseConnector.AddCredentials(uri, credentials);
			Logger.ExitingMethod();
		}

		protected string getSiteAsyncID()
		{
			// The fresh GUID makes every key unique, so AddAsyncOperation never rejects an
			// operation started through this ID even for the same Uri; the Uri prefix only groups
			// keys for reading.
			return (mUri.ToString() + cAsyncIDSeparator + Guid.NewGuid().ToString());
		}

		protected string getSearchAsyncID()
		{
			return (mUri.ToString() + cAsyncIDSeparator + Guid.NewGuid().ToString());
		}

		protected string getListAsyncID()
		{
			return (mUri.ToString() + cAsyncIDSeparator + mID + cAsyncIDSeparator + Guid.NewGuid().ToString());
		}

		protected string getItemAsyncID()
		{
			// Unlike the list ID, there is no separator between mID and the GUID here, so with mID
			// "7" the key ends in "...:7" followed directly by the GUID text.
			return (mUri.ToString() + cAsyncIDSeparator + DynamicContainerID + cAsyncIDSeparator + mID + Guid.NewGuid().ToString());
		}

		/// <summary>
		/// isNotAuthorizedException looks at the response to determine if the
		/// http response code was forbidden (403) or not authorized (401).
		/// </summary>
		/// __________________________________________________________________
		protected bool IsNotAuthorizedException(WebException webex)
		{
			if (webex.Status == WebExceptionStatus.ProtocolError)
			{
				if (webex.Response is HttpWebResponse)
				{
					HttpWebResponse httpResponse = (webex.Response as HttpWebResponse);
					// Both 401 and 403 count as not authorized, so a forbidden resource is handled
					// the same way as wrong or missing credentials.
					return httpResponse.StatusCode == HttpStatusCode.Forbidden || httpResponse.StatusCode == HttpStatusCode.Unauthorized;
				}
				return false;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// GetRows returns all of the non-media attached Rows as
		/// a name of a XmlNode list
		/// </summary>
		/// <param name="node">XmlNode</param>
		/// <returns>List&lt;XmlNode&gt;</returns>
		protected List<XmlNode> getRows(XmlNode node)
		{
			List<XmlNode> rows = new List<XmlNode>();
			foreach (XmlNode child in node)
			{
				if (child.Name.Equals("rs:data") || child.Name.Equals("Result"))
				{
					foreach (XmlNode row in child)
					{
						if (row.Name.Equals("z:row"))
						{
							rows.Add(row);
						}
					}
				}
			}
			return rows;
		}

		/// <summary>
		/// sortRows returns a list of Item object sorted by their FileReference
		/// </summary>
		/// <param name="nodes"></param>
		/// <returns></returns>
		protected IList<Item> sortRows(List<XmlNode> nodes)
		{
			SortedList<string, Item> files = new SortedList<string, Item>();
			foreach (XmlNode node in nodes)
			{
				Item file = new Item(ActivityReporter, this, node);
				// SortedList.Add throws on a duplicate key, so two rows with the same
				// ParentFileReference make the whole sort fail rather than dropping one.
				files.Add(file.ParentFileReference, file);
			}
			// The returned list is ordered by the key string with the default comparer, not by the
			// order the server returned the rows.
			return files.Values;
		}

		/// <summary>
		/// buildPackage constructs an XML document from the file contents.
		/// This is apparently centralized to support error checking, but
		/// I have no idea what errors can exist.
		/// </summary>
		/// <param name="sb">StringBuilder</param>
		/// <returns>XmlDocument</returns>
		protected XmlNode buildPackage(StringBuilder sb)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// LoadXml throws XmlException on malformed input, so callers receive the parse error
			// rather than a null node.
			xmlDoc.LoadXml(sb.ToString());
			return xmlDoc.DocumentElement;
		}

		/// <summary>
		/// Convenience method to simplify the code used to build
		/// XML documents for serialization.
		/// </summary>
		/// <param name="w">stream to write to</param>
		protected virtual void toXml(XmlTextWriter w)
		{
			// mUri must be set here, since a null Uri throws; toXml does not check it.
			w.WriteAttributeString(cUrl, mUri.ToString());
			// mID would be mWebID for webs, and listID for lists
			w.WriteAttributeString(cID, mID);
			// The date is written as UTC in the current culture's default format, so
			// DateTime.MinValue is written as its UTC form and is read back by build as UTC.
			w.WriteAttributeString(cCreatedOn, mCreatedOn.ToUniversalTime().ToString());
			w.WriteAttributeString(cCreatedBy, mCreatedBy);
			w.WriteAttributeString(cModifiedOn, mModifiedOn.ToUniversalTime().ToString());
			w.WriteAttributeString(cModifiedBy, mModifiedBy);
			w.WriteAttributeString(cContainerID, mPersistentContainerID);
			w.WriteAttributeString(cContainerDisplayName, mPersistentContainerDisplayName);
		}

		public string ToXml()
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter w = new XmlTextWriter(sw);
			// The element name is fixed, so the output records no derived type; build reads
			// attributes only and does not check the element name.
			w.WriteStartElement("BaseConnector");
			toXml(w);
			w.WriteEndElement();
			return sw.ToString();
		}

		public override string ToString()
		{
			return mDisplayName;
		}

		#endregion

	}

}
