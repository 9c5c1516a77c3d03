using System.Xml;

using DraraVan.Utilities;

namespace DraraVan.Connectors
{
	/// <summary>
	/// Item is one row (z:row) of a SharePoint list or library.
	/// </summary>
	public class Item : BaseConnector
	{
		public const string cFileRef = "ows_FileRef";

		// lookup values are written as "ID;#value"
		private const string cLookupSeparator = ";#";

		protected string mParentFileReference = "";

		public Item(IActivityReporter activityReporter, BaseConnector container, XmlNode row)
			: base(activityReporter, container, row)
		{
			XmlNode fileRef = row.Attributes.GetNamedItem(cFileRef);
			if (fileRef != null)
			{
				string value = fileRef.Value;
				int separator = value.IndexOf(cLookupSeparator);
				mParentFileReference = separator < 0 ? value : value.Substring(separator + cLookupSeparator.Length);
			}
		}

		/// <summary>
		/// ParentFileReference is the row's file reference (its
		/// path in the site) without the lookup ID prefix
		/// </summary>
		public string ParentFileReference
		{
			get
			{
				return mParentFileReference;
			}
		}
	}
}
