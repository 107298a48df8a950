/*
 * Resolves external entities for XML readers from a local DTD source before falling back to
 * XmlUrlResolver; the setters return this so they can be chained at construction.
 */
using System;
using System.IO;
using hi2txt.lang_java;

namespace hi2txt.wellano.common.xml
{
	internal class XMLEntityResolver : System.Xml.XmlUrlResolver
	{
		private string dtdLocation;
		private string dtdContent;
		public XMLEntityResolver() : base()
		{
		}
		public XMLEntityResolver setDTDLocation(string dtdLocation)
		{
			this.dtdLocation = dtdLocation;
			return this;
		}
		public XMLEntityResolver setDTDContent(string dtdContent)
		{
			this.dtdContent = dtdContent;
			return this;
		}
		public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
		{
			if (this.dtdLocation != null)
			{
				// Matches when the requested URI path contains the file name of dtdLocation,
				// whatever folder the document names.
				if (absoluteUri.AbsolutePath.Contains(new FileInfo(dtdLocation).Name))
				{
					return File.OpenRead(this.dtdLocation);
				}
			}
			if (this.dtdContent != null)
			{
				// A non-empty dtdContent is returned for every entity request that reaches here,
				// not only DTDs.
				if (dtdContent.length() > 0)
				{
                    return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(this.dtdContent));
				}
			}
			return base.GetEntity(absoluteUri, role, ofObjectToReturn);
		}
	}
}
